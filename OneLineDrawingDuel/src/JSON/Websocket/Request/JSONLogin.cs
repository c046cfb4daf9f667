/*
 * Login request whose parameter is the user's own UserData object, not a copy, so changes to
 * user.Data made before serialization are sent too.
 */
using OneLineDrawingDuel.JSON;
using OneLineDrawingDuel.Model;

namespace OneLineDrawingDuel.JSON.Websocket.Request
{
    public class JSONLogin : JSONRequest
    {
        public UserData Param { get; set; }

        public JSONLogin(User user)
        {
            Request = Const.WEBSOCKET_MESSAGE.login.ToString();
            Param = user.Data;
        }
    }
}
