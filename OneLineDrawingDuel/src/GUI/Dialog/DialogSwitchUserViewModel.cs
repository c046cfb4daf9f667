/*
 * Dialog view model that adds nothing of its own to ViewModelBase.
 */
using OneLineDrawingDuel.Model;
using OneLineDrawingDuel.ViewModel;

namespace OneLineDrawingDuel.GUI.Dialog
{
    public class DialogSwitchUserViewModel : ViewModelBase
    {
        public DialogSwitchUserViewModel()
        {
        }
    }
}
