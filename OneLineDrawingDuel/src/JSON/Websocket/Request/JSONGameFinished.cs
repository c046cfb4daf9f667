/*
 * Request reporting the end of a game with a score that defaults to 0; the reason enum is sent by
 * name, so renaming win or timeout changes the sent value.
 */
namespace OneLineDrawingDuel.JSON.Websocket.Request
{
    public class JSONGameFinished : JSONRequest
    {
        public enum REASON
        {
            win,
            timeout
        }

        public class JSONGameFinishedData
        {
            public string reason { get; set; }
            public int score { get; set; }
        }

        public JSONGameFinishedData Param { get; set; }

        public JSONGameFinished(REASON reason, int score = 0)
        {
            Request = Model.Const.WEBSOCKET_MESSAGE.gamefinished.ToString();
            Param = new JSONGameFinishedData() { reason = reason.ToString(), score = score };
        }
    }
}
