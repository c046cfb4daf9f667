/*
 * Game start response: a waiting flag, the opponent's short profile, the drawing as a string and a
 * reply string; absent fields keep their defaults.
 */
namespace OneLineDrawingDuel.JSON.Websocket.Response
{
    public class JSONGameStart : JSONResponse
    {
        public class JSONGameStartData
        {
            public bool Waiting { get; set; } = false;
            public UserDataShort Opponent { get; set; }
            public string Drawing { get; set; }
            public string Reply { get; set; }
        }

        public JSONGameStartData Param { get; set; }

    }
}
