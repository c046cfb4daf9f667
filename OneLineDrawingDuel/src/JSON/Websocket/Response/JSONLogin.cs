/*
 * Login response returning the user's full profile.
 */
namespace OneLineDrawingDuel.JSON.Websocket.Response
{
    public class JSONLogin : JSONResponse
    {
        public UserData Param { get; set; }
    }
}
