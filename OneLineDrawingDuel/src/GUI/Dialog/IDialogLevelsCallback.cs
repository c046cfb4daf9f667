/*
 * Callback reporting a dialog close or a chosen level number within a pack.
 */
using OneLineDrawingDuel.JSON;

namespace OneLineDrawingDuel.GUI.Dialog
{
    public interface IDialogLevelsCallback
    {
        void OnClose();
        void OnLevelClicked(LevelPack pack, int level);
    }
}
