/*
 * Request sending the practice progress to the server as the string produced by
 * LevelPackProgress.Zip, under the backuplocalgame message name.
 */
using OneLineDrawingDuel.Model;

namespace OneLineDrawingDuel.JSON.Websocket.Request
{
    public class JSONBackupLocalGame : JSONRequest
    {
        public class JSONBackupLocalGameData
        {
            public string progress { get; set; } = "";
        }

        public JSONBackupLocalGameData Param { get; set; }

        public JSONBackupLocalGame(LevelPackProgress progress)
        {
            Request = Const.WEBSOCKET_MESSAGE.backuplocalgame.ToString();
            Param = new JSONBackupLocalGameData() { progress = progress.Zip() };
        }
    }

}
