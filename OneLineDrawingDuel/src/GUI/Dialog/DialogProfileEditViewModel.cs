/*
 * Holds the icon and flag numbers a profile edit dialog starts with, taken from the current user.
 */
using System;
using OneLineDrawingDuel.Model;
using OneLineDrawingDuel.ViewModel;

namespace OneLineDrawingDuel.GUI.Dialog
{
    public class DialogProfileEditViewModel : ViewModelBase
    {
        public int SelectedIcon { get; set; } = 1;
        public int SelectedFlag { get; set; } = 1;

        public DialogProfileEditViewModel()
        {
            // If there is no user, the value is 1. An icon of 0 becomes 1, and anything above
            // ICON_COUNT becomes ICON_COUNT.
            SelectedIcon = Math.Max(1, Math.Min(DataBag.Instance.User?.Data.Icon ?? 1, Model.Const.ICON_COUNT));
            SelectedFlag = Math.Max(1, Math.Min(DataBag.Instance.User?.Data.Flag ?? 1, Model.Const.FLAG_COUNT));
        }
    }
}
