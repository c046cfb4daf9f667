/*
 * Callback that lets a dialog waiting on an invitation report cancellation.
 */
namespace OneLineDrawingDuel.GUI.Dialog
{
    public interface IDialogInvitationWaitingCallback
    {
        void OnCancel();
    }
}
