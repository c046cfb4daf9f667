/*
 * Callback receiving the confirming popup, its dialog id and the chosen integer id.
 */
using Rg.Plugins.Popup.Pages;

namespace OneLineDrawingDuel.GUI.Dialog
{
    public interface IDialogImageListCallback
    {
        void OnOk(PopupPage popup, string dialogId, int id);
    }
}
