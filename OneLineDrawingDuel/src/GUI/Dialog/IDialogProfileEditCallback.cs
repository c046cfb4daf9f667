/*
 * Callback returning the edited name with integer icon and flag values, or a close.
 */
namespace OneLineDrawingDuel.GUI.Dialog
{
    public interface IDialogProfileEditCallback
    {
        void OnOk(string name, int icon, int flag);
        void OnClose();
    }
}
