/*
 * Response listing the connected users as short profiles.
 */
using System.Collections.Generic;

namespace OneLineDrawingDuel.JSON.Websocket.Response
{
    public class JSONGetConnectedUsers : JSONResponse
    {
        public List<UserDataShort> Param { get; set; }
    }
}
