/*
 * Lists the settings items that can change, and the callback that receives close, change and cloud
 * events.
 */
namespace OneLineDrawingDuel.GUI.Dialog
{
    public enum CHANGETYPE
    {
        MUSIC,
        SOUND,
        VIBRATE,
        MUTE_INVITATIONS_DURING_PACTICE
    }

    public interface IDialogSettingsCallback
    {
        void OnClose();
        void OnChanged(CHANGETYPE item);
        void OnCloud();
    }
}
