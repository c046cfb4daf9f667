/*
 * Request for a slice of the highscore list starting at from with count entries; the 200 default
 * applies only when the data object is built without this constructor.
 */
namespace OneLineDrawingDuel.JSON.Websocket.Request
{
    public class JSONGetHighscore : JSONRequest
    {
        public class JSONGetHighscoreData
        {
            public int from { get; set; }
            public int count { get; set; } = 200;
        }

        public JSONGetHighscoreData Param { get; set; }

        public JSONGetHighscore(int from, int count)
        {
            Request = Model.Const.WEBSOCKET_MESSAGE.gethighscore.ToString();
            Param = new JSONGetHighscoreData() { from = from, count = count };
        }
    }
}
