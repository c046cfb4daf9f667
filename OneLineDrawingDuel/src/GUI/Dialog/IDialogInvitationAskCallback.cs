/*
 * Callback for an invitation prompt: cancel, accept, or clicking the opponent's short user data.
 */
using OneLineDrawingDuel.JSON;

namespace OneLineDrawingDuel.GUI.Dialog
{
    public interface IDialogInvitationAskCallback
    {
        void OnCancel();
        void OnAccept();
        void OnOpponentClicked(UserDataShort opponent);
    }
}
