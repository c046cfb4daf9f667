/*
 * Callback for the user list: close, start a game at a level, or open or invite a user by id.
 */
namespace OneLineDrawingDuel.GUI.Dialog
{
    public interface IDialogUsersCallback
    {
        void OnClose();
        void OnStartNewGame(int level);
        void OnUserClicked(int id);
        void OnInviteClicked(int id);
    }
}
