/*
 * Request for one user's info, looked up either by numeric id or by guid. Param is typed object so
 * either data class fits, and the serialized parameter holds id or guid depending on which
 * constructor was used.
 */
namespace OneLineDrawingDuel.JSON.Websocket.Request
{
    public class JSONGetUserInfo : JSONRequest
    {
        public class JSONGetUserInfoDataId
        {
            public int id { get; set; } = -1;
        }

        public class JSONGetUserInfoDataGUID
        {
            public string guid { get; set; } = "";
        }

        public object Param { get; set; }

        public JSONGetUserInfo(int id)
        {
            Request = Model.Const.WEBSOCKET_MESSAGE.getuserinfo.ToString();
            Param = new JSONGetUserInfoDataId() { id = id };
        }

        public JSONGetUserInfo(string guid)
        {
            Request = Model.Const.WEBSOCKET_MESSAGE.getuserinfo.ToString();
            Param = new JSONGetUserInfoDataGUID() { guid = guid };
        }
    }
}
