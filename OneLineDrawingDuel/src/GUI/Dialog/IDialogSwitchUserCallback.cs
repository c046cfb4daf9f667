/*
 * Callback reporting a dialog close or a request to switch to the given guid string.
 */
namespace OneLineDrawingDuel.GUI.Dialog
{
    public interface IDialogSwitchUserCallback
    {
        void OnClose();
        void OnSwitchUser(string guid);
    }
}
