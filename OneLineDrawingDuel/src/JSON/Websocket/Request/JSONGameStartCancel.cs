/*
 * Request with no parameters withdrawing a pending game start.
 */
namespace OneLineDrawingDuel.JSON.Websocket.Request
{
    public class JSONGameStartCancel : JSONRequest
    {
        public JSONGameStartCancel()
        {
            Request = Model.Const.WEBSOCKET_MESSAGE.gamestartcancel.ToString();
        }
    }
}
