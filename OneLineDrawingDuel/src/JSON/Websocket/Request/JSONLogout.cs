/*
 * Request with no parameters ending the session under the logout message name.
 */
namespace OneLineDrawingDuel.JSON.Websocket.Request
{
    public class JSONLogout : JSONRequest
    {
        public JSONLogout()
        {
            Request = Model.Const.WEBSOCKET_MESSAGE.logout.ToString();
        }
    }
}
