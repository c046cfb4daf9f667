/*
 * Response carrying an updated full user profile.
 */
namespace OneLineDrawingDuel.JSON.Websocket.Response
{
    public class JSONRefreshUser : JSONResponse
    {
        public UserData Param { get; set; }
    }
}
