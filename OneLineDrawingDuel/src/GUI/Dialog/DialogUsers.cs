/*
 * Keeps a bindable list of user rows for a dialog in step with a list of user records that is
 * always assigned whole. Assigning UsersModel merges by Id: rows with a known Id get their record
 * replaced, unseen Ids are appended, and rows whose Id is no longer present are removed. Bound
 * views therefore receive individual add, remove and property-change notifications instead of a
 * rebuilt collection. Assigning null clears every row.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using OneLineDrawingDuel.JSON;
using OneLineDrawingDuel.Model;
using OneLineDrawingDuel.ViewModel;
using Xamarin.Forms;

namespace OneLineDrawingDuel.GUI.Dialog
{
    public class DialogUsersListItem : ViewModelBase
    {
        private UserDataShort _user;
        public UserDataShort User
        {
            get { return _user; }
            set
            {
                // Every display property below reads _user, so replacing the record must raise a
                // change for each of them for bound labels to refresh.
                _user = value;
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(Id));
                OnPropertyChanged(nameof(Score));
                OnPropertyChanged(nameof(Pos));
                OnPropertyChanged(nameof(Icon));
                OnPropertyChanged(nameof(Flag));
            }
        }

        public string Name => _user?.Name;
        /// <summary>
        /// Falls back to -1 when no record is set.
        /// </summary>
        public int    Id => _user?.Id ?? -1;

        public string Score => $"{Resources.AppResource.IDS_SCORE}: {_user?.Score}";
        public string Pos => $"{Resources.AppResource.IDS_POSITION}: {_user?.Position}";

        /// <summary>
        /// Icon and Flag fall back to 1 when no record is set.
        /// </summary>
        public int Icon => _user?.Icon ?? 1;
        public int Flag => _user?.Flag ?? 1;
    }

    public class DialogUsersViewModel : ViewModelBase
    {
        /// <summary>
        /// Write-only: assigning a list runs the merge and does not keep the list itself.
        /// </summary>
        public List<UserDataShort> UsersModel { set => UpdateGUIList(value); }

        public ObservableCollection<DialogUsersListItem> Users { get; private set; }

        public DialogUsersViewModel()
        {
            Users = new ObservableCollection<DialogUsersListItem>();
        }

        private void UpdateGUIList(List<UserDataShort> newList)
        {
            if (newList != null)
            {
                foreach (UserDataShort user in newList)
                {
                    // The lookup is linear, so a merge costs rows times records. If newList
                    // repeats an Id, the later record overwrites the row created or updated for
                    // the earlier one.
                    DialogUsersListItem item = Users.FirstOrDefault(u => u.Id == user.Id);
                    if (item == null)
                    {
                        item = new DialogUsersListItem {User = user};
                        Users.Add(item);
                    }
                    else
                    {
                        item.User = user;
                    }
                }

                // Rows to drop are gathered first because removing from Users while enumerating it
                // would invalidate the enumerator.
                var toRemoveFromUsers = new List<DialogUsersListItem>(8);
                foreach (DialogUsersListItem user in Users)
                {
                    UserDataShort userData = newList.FirstOrDefault(u => u.Id == user.Id);
                    if (userData == null)
                    {
                        toRemoveFromUsers.Add(user);
                    }
                }
                foreach (DialogUsersListItem user in toRemoveFromUsers)
                {
                    Users.Remove(user);
                }
            }
            else
            {
                Users.Clear();
            }
        }
    }
}
