/*
 * Callback for the menu's profile area: edit or show the profile.
 */
namespace OneLineDrawingDuel.GUI.MainMenu
{
    internal interface ICanvasMenuProfileCallback
    {
        void EditProfile();
        void ShowProfile();
    }
}
