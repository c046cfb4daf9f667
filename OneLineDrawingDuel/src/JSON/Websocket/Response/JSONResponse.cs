/*
 * Base of all responses: message name and result, both the string "null" by default, plus an
 * untyped parameter.
 */
namespace OneLineDrawingDuel.JSON.Websocket.Response
{
    public class JSONResponse
    {
        public string Response = "null";
        public string Result = "null";

        public object Param = null;
    }
}
