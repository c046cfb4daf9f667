/*
 * Request with no parameters asking only for the number of connected users.
 */
namespace OneLineDrawingDuel.JSON.Websocket.Request
{
    public class JSONGetConnectedUsersCount : JSONRequest
    {
        public JSONGetConnectedUsersCount()
        {
            Request = Model.Const.WEBSOCKET_MESSAGE.getconnecteduserscount.ToString();
        }
    }
}
