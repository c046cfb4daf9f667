/*
 * Callback for a two-button question; each reply passes back the asking dialog.
 */
namespace OneLineDrawingDuel.GUI.Dialog
{
    public interface IDialogQuestionCallback
    {
        void OnReplyLeft(DialogQuestion callerDialog);
        void OnReplyRight(DialogQuestion callerDialog);
    }
}
