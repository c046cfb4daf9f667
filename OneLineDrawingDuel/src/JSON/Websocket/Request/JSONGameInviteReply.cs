/*
 * Internal request answering a game invitation with a reply name and the opponent's id. Enum
 * members travel as their names, such as "cannotaccept", so renaming one changes the sent string.
 */
namespace OneLineDrawingDuel.JSON.Websocket.Request
{
    class JSONGameInviteReply : JSONRequest
    {
        public enum REPLY
        {
            accept,
            cancel,
            cannotaccept
        }

        public class JSONGameInviteReplyParam
        {
            /// <summary>
            /// Placeholders -1 and "" hold until the object initializer in the outer constructor
            /// fills both fields.
            /// </summary>
            public JSONGameInviteReplyParam()
            {
                opponent = -1;
                reply = "";
            }

            public int opponent { get; set; }

            public string reply { get; set; }
        }

        public JSONGameInviteReplyParam Param { get; set; }

        public JSONGameInviteReply(REPLY reply, int opponent)
        {
            Request = Model.Const.WEBSOCKET_MESSAGE.gameinvitereply.ToString();
            Param = new JSONGameInviteReplyParam() { reply = reply.ToString(), opponent = opponent };
        }
    }
}
