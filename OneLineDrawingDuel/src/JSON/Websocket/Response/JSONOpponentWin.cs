/*
 * Internal response reporting the opponent's winning score.
 */
namespace OneLineDrawingDuel.JSON.Websocket.Response
{
    class JSONOpponentWin : JSONResponse
    {
        public class JSONOpponentWinData
        {
            public int score { get; set; }
        }

        public JSONOpponentWinData Param { get; set; }
    }
}
