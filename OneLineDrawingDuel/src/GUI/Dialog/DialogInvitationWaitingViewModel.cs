/*
 * Empty view model set as the waiting dialog's binding context.
 */
using OneLineDrawingDuel.Model;
using OneLineDrawingDuel.ViewModel;

namespace OneLineDrawingDuel.GUI.Dialog
{
    public class DialogInvitationWaitingViewModel : ViewModelBase
    {
        public DialogInvitationWaitingViewModel() : base() { }
    }
}
