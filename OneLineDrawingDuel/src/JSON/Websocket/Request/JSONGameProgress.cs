/*
 * Request sending the player's progress in the current game as a percent.
 */
namespace OneLineDrawingDuel.JSON.Websocket.Request
{
    public class JSONGameProgress : JSONRequest
    {
        public class JSONGameProgressData
        {
            public int percent { get; set; }
        }

        public JSONGameProgressData Param { get; set; }

        /// <summary>
        /// The percent is passed through unchanged; no range check happens here.
        /// </summary>
        public JSONGameProgress(int percent)
        {
            Request = Model.Const.WEBSOCKET_MESSAGE.gameprogress.ToString();
            Param = new JSONGameProgressData() { percent = percent };
        }
    }
}
