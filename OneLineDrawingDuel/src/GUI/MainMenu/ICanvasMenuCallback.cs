/*
 * Callback for main menu actions; the online user count may be null, and starting practice returns
 * a task.
 */
using System.Threading.Tasks;

namespace OneLineDrawingDuel.GUI.MainMenu
{
    internal interface ICanvasMenuCallback
    {
        int? OnlineUserCount { get; }
        void ClickedOnline();
        Task ClickedPractice(bool animation = true);
        void ClickedSettings();
        void ClickedHighscore();
    }
}
