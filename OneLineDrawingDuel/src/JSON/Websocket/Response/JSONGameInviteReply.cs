/*
 * Server answer to a game invitation, carrying only the reply as a string.
 */
namespace OneLineDrawingDuel.JSON.Websocket.Response
{
    public class JSONGameInviteReply : JSONResponse
    {
        public class JSONGameInviteReplyData
        {
            public string reply { get; set; }
        }

        public JSONGameInviteReplyData Param { get; set; }
    }
}
