/*
 * Callback that lets a dialog waiting for a new game report cancellation.
 */
namespace OneLineDrawingDuel.GUI.Dialog
{
    public interface IDialogNewGameWaitingCallback
    {
        void OnCancel();
    }
}
