/*
 * Internal response to a user switch, carrying the new user's profile and a progress string.
 */
namespace OneLineDrawingDuel.JSON.Websocket.Response
{
    class JSONSwitchUser : JSONResponse
    {
        public class JSONSwitchUserData
        {
            public UserData User { get; set; }
            public string LocalProgressZip { get; set; }
        }

        public JSONSwitchUserData Param { get; set; }
    }
}
