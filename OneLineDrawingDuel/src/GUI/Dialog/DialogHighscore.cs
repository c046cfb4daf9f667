/*
 * Supplies the data behind a highscore dialog. Each list item copies a UserDataShort, shows its
 * zero-based position as a one-based string, and picks row and text colours by whether the entry
 * belongs to the signed-in user. The view model takes a whole list through the write-only
 * UsersModel setter and rebuilds the observable Users collection in place. It also records the
 * current user's entry in User and updates the two availability flags the view binds to.
 */
using OneLineDrawingDuel.JSON;
using OneLineDrawingDuel.Model;
using OneLineDrawingDuel.ViewModel;
using OneLineDrawingDuel.Util;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OneLineDrawingDuel.GUI.Dialog
{
    public class DialogHighscoreListItem : UserDataShort
    {
        /// <summary>
        /// Hides the numeric base Position for binding, so a base position of 0 shows as "1".
        /// </summary>
        public new string Position
        {
            get { return (base.Position + 1) + ""; }
        }

        public DialogHighscoreListItem(UserDataShort baseData)
        {
            Id = baseData.Id;
            Name = baseData.Name;
            Icon = baseData.Icon;
            Flag = baseData.Flag;
            Score = baseData.Score;
            base.Position = baseData.Position;
        }

        public bool IsMe
        {
            // Compares against the user id held in DataBag; the null-conditional access avoids a
            // throw when no user or user data is loaded.
            get { return Id == DataBag.Instance.User?.Data?.Id; }
        }

        public Color ItemRowColor
        {
            get { return IsMe ? Colors.BLUE_LIGHT : Colors.BACKGROUND_POPUP; }
        }

        public Color ItemTextColor
        {
            get { return IsMe ? Colors.BUTTON_COLOR : Colors.BLUE_DARK;  }
        }
    }

    public class DialogHighscoreViewModel : ViewModelBase
    {
        private bool _listAvailable;

        public DialogHighscoreListItem User { get; private set; }

        public bool NoListAvailable
        {
            get { return !_listAvailable; }
        }
        public bool ListAvailable
        {
            get { return _listAvailable; }
            set {
                _listAvailable = value;
                // NoListAvailable is derived from the same field, so both names must be raised for
                // the view to refresh both bindings.
                OnPropertyChanged("ListAvailable");
                OnPropertyChanged("NoListAvailable");
            }
        }

        public List<UserDataShort> UsersModel
        {
            set { UpdateGUIList(value); }
        }

        /// <summary>
        /// Clearing first means a null list leaves Users empty, User null and ListAvailable false;
        /// if several items carry the current user's id, User ends up as the last one.
        /// </summary>
        private void UpdateGUIList(List<UserDataShort> newList)
        {
            Users.Clear();
            User = null;
            if (newList != null)
            {
                foreach (var item in newList)
                {
                    Users.Add(new DialogHighscoreListItem(item));
                    if (item.Id == DataBag.Instance.User?.Data?.Id)
                        User = Users.Last();
                }
            }
            ListAvailable = Users?.Count > 0;
        }

        public ObservableCollection<DialogHighscoreListItem> Users { get; private set; }

        public DialogHighscoreViewModel() : base()
        {
            Users = new ObservableCollection<DialogHighscoreListItem>();
        }
    }
}
