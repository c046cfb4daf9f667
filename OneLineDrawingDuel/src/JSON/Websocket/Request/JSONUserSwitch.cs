/*
 * Request asking to switch to the user identified by the given guid, sent under the userswitch
 * message name.
 */
namespace OneLineDrawingDuel.JSON.Websocket.Request
{
    public class JSONUserSwitch : JSONRequest
    {
        public class JSONUserSwitchData
        {
            public string guid { get; set; } = "";
        }

        public JSONUserSwitchData Param { get; set; }

        public JSONUserSwitch(string guid)
        {
            Request = Model.Const.WEBSOCKET_MESSAGE.userswitch.ToString();
            Param = new JSONUserSwitchData() { guid = guid };
        }
    }
}
