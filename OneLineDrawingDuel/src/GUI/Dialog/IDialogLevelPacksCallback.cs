/*
 * Callback for the level pack list. Choosing a pack returns a task and animates unless animation
 * is passed as false.
 */
using System.Threading.Tasks;
using OneLineDrawingDuel.JSON;

namespace OneLineDrawingDuel.GUI.Dialog
{
    public interface IDialogLevelPacksCallback
    {
        void OnClose();
        Task OnPackClicked(LevelPack pack, bool animation = true);
    }
}
