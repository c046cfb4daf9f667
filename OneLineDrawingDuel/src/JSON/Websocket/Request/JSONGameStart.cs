/*
 * Request to start a game on a level against an opponent id; both data fields default to -1, but
 * this constructor always overwrites them.
 */
namespace OneLineDrawingDuel.JSON.Websocket.Request
{
    public class JSONGameStart : JSONRequest
    {
        public class JSONGameStartData
        {
            public int level { get; set; } = -1;
            public int opponent { get; set; } = -1;
        }

        public JSONGameStartData Param { get; set; }

        public JSONGameStart(int level, int opponent)
        {
            Request = Model.Const.WEBSOCKET_MESSAGE.gamestart.ToString();
            Param = new JSONGameStartData() { level = level, opponent = opponent };
        }
    }

}
