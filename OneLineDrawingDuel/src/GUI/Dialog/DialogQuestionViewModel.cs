/*
 * Empty view model; the dialog's binding context adds nothing beyond ViewModelBase.
 */
using OneLineDrawingDuel.Model;
using OneLineDrawingDuel.ViewModel;

namespace OneLineDrawingDuel.GUI.Dialog
{
    public class DialogQuestionViewModel : ViewModelBase
    {
        public DialogQuestionViewModel()
        { }
    }
}
