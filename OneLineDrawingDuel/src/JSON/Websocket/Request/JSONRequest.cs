/*
 * Base of all requests: a message name that is the string "null" until set, plus an untyped
 * parameter object.
 */
namespace OneLineDrawingDuel.JSON.Websocket.Request
{
    public class JSONRequest
    {
        public string Request = "null";

        public object Param = null;
    }
}
