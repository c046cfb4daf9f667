/*
 * Holds whether the invitation is a practice game and raises a change notification on each set, so
 * bound views refresh.
 */
using OneLineDrawingDuel.Model;
using OneLineDrawingDuel.ViewModel;

namespace OneLineDrawingDuel.GUI.Dialog
{
    public class DialogInvitationAskViewModel : ViewModelBase
    {
        private bool _isPractice;
        public bool IsPractice { get => _isPractice; set { _isPractice = value; OnPropertyChanged(nameof(IsPractice)); } }

        public DialogInvitationAskViewModel() : base() { }
    }
}
