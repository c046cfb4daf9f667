/*
 * Callback an info dialog invokes once it has been closed.
 */
namespace OneLineDrawingDuel.GUI.Dialog
{
    public interface IDialogInfoCallback
    {
        void OnClosed();
    }
}
