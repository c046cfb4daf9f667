/*
 * Response giving the opponent's progress in the running game as a percent.
 */
namespace OneLineDrawingDuel.JSON.Websocket.Response
{
    public class JSONGameProgress : JSONResponse
    {
        public class JSONGameProgressData
        {
            public int percent { get; set; }
        }

        public JSONGameProgressData Param { get; set; }
    }
}
