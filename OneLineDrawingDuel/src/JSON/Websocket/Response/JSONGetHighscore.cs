/*
 * Response listing highscore entries as short profiles.
 */
using System.Collections.Generic;

namespace OneLineDrawingDuel.JSON.Websocket.Response
{
    public class JSONGetHighscore : JSONResponse
    {
        public List<UserDataShort> Param { get; set; }
    }
}
