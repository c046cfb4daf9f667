/*
 * Callback for a highscore dialog: closing it or clicking a user id.
 */
namespace OneLineDrawingDuel.GUI.Dialog
{
    public interface IDialogHighscoreCallback
    {
        void OnClose();
        void OnUserClicked(int id);
    }
}
