/*
 * Binding source for the settings popup that keeps no copies of the settings. Each toggle reads
 * and writes the shared settings data directly, then reports the kind of change through the
 * callback. The toggle setters do not raise change notifications for themselves. Only the
 * mute-invitations setter raises one, for the info text that depends on it.
 */
using OneLineDrawingDuel.Model;
using OneLineDrawingDuel.Resources;
using OneLineDrawingDuel.ViewModel;
using Xamarin.Forms;

namespace OneLineDrawingDuel.GUI.Dialog
{
    public class DialogSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// Set once in the constructor and used by every toggle setter.
        /// </summary>
        private IDialogSettingsCallback _callback;

        public bool Music
        {
            get
            {
                return DataBag.Instance.Settings.Data.Music;
            }
            set
            {
                DataBag.Instance.Settings.Data.Music = value;
                // The value is stored first and the callback is called second, so the callback can
                // read the new value from the shared settings.
                _callback.OnChanged(CHANGETYPE.MUSIC);
            }
        }

        public bool Sound
        {
            get
            {
                return DataBag.Instance.Settings.Data.Sound;
            }
            set
            {
                DataBag.Instance.Settings.Data.Sound = value;
                _callback.OnChanged(CHANGETYPE.SOUND);
            }
        }

        public bool Vibration
        {
            get
            {
                return DataBag.Instance.Settings.Data.Vibration;
            }
            set
            {
                DataBag.Instance.Settings.Data.Vibration = value;
                _callback.OnChanged(CHANGETYPE.VIBRATE);
            }
        }

        public bool MuteInvitationsDuringPractice
        {
            get
            {
                return DataBag.Instance.Settings.Data.MuteInvitationsDuringPractice;
            }
            set
            {
                DataBag.Instance.Settings.Data.MuteInvitationsDuringPractice = value;
                // The info text is computed from the stored flag, so this notification must come
                // after the store above. Otherwise the bindings would re-read the old value.
                OnPropertyChanged("MuteInvitationsDuringPracticeInfo");
                _callback.OnChanged(CHANGETYPE.MUTE_INVITATIONS_DURING_PACTICE);
            }
        }

        public string MoreMenuCaption
        {
            get
            {
                // Adds a literal "..." to the localized caption, so the label reads, for example,
                // "More...".
                return AppResource.IDS_MORE + "...";
            }
        }

        public bool NotIOS
        {
            get
            {
                // True on every platform except iOS.
                return Device.RuntimePlatform != Device.iOS;
            }
        }

        public string MuteInvitationsDuringPracticeInfo
        {
            get
            {
                // When the flag is off this returns the OFF text, and when it is on it returns the
                // ON text. It is re-read whenever the notification in the setter fires.
                if (!DataBag.Instance.Settings.Data.MuteInvitationsDuringPractice)
                {
                    return AppResource.IDS_NO_INVITATION_DURING_PRACTICE_INFO_OFF;
                }
                else
                {
                    return AppResource.IDS_NO_INVITATION_DURING_PRACTICE_INFO_ON;
                }
            }
        }

        public DialogSettingsViewModel(IDialogSettingsCallback callback)
        {
            // A null callback makes every toggle setter throw, because they call it without a
            // check.
            _callback = callback;
        }
    }
}
