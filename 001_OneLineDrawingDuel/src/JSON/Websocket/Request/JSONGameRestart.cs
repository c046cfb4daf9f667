namespace OneLineDrawingDuel.JSON.Websocket.Request
{
    public class JSONGameRestart : JSONRequest
    {
        public JSONGameRestart(int level = -1)
        {
            Request = Model.Const.WEBSOCKET_MESSAGE.gamerestart.ToString();
        }
    }

}
