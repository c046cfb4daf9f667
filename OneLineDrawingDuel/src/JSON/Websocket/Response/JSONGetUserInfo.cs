/*
 * Response carrying one user's full profile.
 */
namespace OneLineDrawingDuel.JSON.Websocket.Response
{
    public class JSONGetUserInfo : JSONResponse
    {
        public UserData Param { get; set; }
    }
}
