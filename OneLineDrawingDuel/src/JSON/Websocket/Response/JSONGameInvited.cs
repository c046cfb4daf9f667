/*
 * Invitation notice carrying the inviting user's short profile.
 */
namespace OneLineDrawingDuel.JSON.Websocket.Response
{
    public class JSONGameInvited : JSONResponse
    {
        public UserDataShort Param { get; set; }
    }
}
