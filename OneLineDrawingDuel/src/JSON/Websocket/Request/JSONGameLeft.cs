/*
 * Request with no parameters announcing that the player left the game.
 */
namespace OneLineDrawingDuel.JSON.Websocket.Request
{
    public class JSONGameLeft : JSONRequest
    {
        public JSONGameLeft()
        {
            Request = Model.Const.WEBSOCKET_MESSAGE.gameleft.ToString();
        }
    }
}
