/*
 * Request with no parameters asking for the list of connected users.
 */
namespace OneLineDrawingDuel.JSON.Websocket.Request
{
    public class JSONGetConnectedUsers : JSONRequest
    {
        public JSONGetConnectedUsers()
        {
            Request = Model.Const.WEBSOCKET_MESSAGE.getconnectedusers.ToString();
        }
    }
}
