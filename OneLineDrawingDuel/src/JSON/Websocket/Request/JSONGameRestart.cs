/*
 * Request to restart a game, with level defaulting to -1. The data object goes into the inherited
 * object-typed Param field, as no typed Param property is declared here.
 */
namespace OneLineDrawingDuel.JSON.Websocket.Request
{
    public class JSONGameRestart : JSONRequest
    {
        public class JSONGameRestartData
        {
            public int level { get; set; } = -1;
        }

        public JSONGameRestart(int level = -1)
        {
            Request = Model.Const.WEBSOCKET_MESSAGE.gamerestart.ToString();
            Param = new JSONGameRestartData() { level = level };
        }
    }

}
