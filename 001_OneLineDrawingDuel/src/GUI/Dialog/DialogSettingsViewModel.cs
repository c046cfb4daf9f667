using OneLineDrawingDuel.DependencyServices;
using OneLineDrawingDuel.Model;
using OneLineDrawingDuel.Resources;
using Xamarin.Forms;

namespace OneLineDrawingDuel.GUI.Dialog
{
    public class DialogSettingsViewModel : ViewModelBase
    {
        public DialogSettingsViewModel(IDialogSettingsCallback callback)
        {
        }

        /// <summary>
        /// Music, Sound and Vibration store the inverse of the switch, so a stored false shows as
        /// on.
        /// </summary>
        public bool Music
        {
            get
            {
                return !Preferences.MusicValue;
            }
            set
            {
                Preferences.MusicValue = !value;
            }
        }
        public bool Sound
        {
            get
            {
                return !Preferences.SoundValue;
            }
            set
            {
                Preferences.SoundValue = !value;
            }
        }
        public bool NotIOS
        {
            get
            {
                // Vibration controls bind IsVisible to this, hiding them on iOS only.
                return Device.RuntimePlatform != "iOS";
            }
        }
        public bool Vibration
        {
            get
            {
                return !Preferences.VibrationValue;
            }
            set
            {
                Preferences.VibrationValue = !value;
            }
        }
        public bool MuteInvitationsDuringPractice
        {
            get
            {
                return Preferences.MuteInvitationsDuringPracticeValue;
            }
            set
            {
                Preferences.MuteInvitationsDuringPracticeValue = value;
            }
        }
        /// <summary>
        /// Not raised on change by these setters, so the text may lag the switch until the binding
        /// is refreshed.
        /// </summary>
        public string MuteInvitationsDuringPracticeInfo
        {
            get
            {
                if (this.MuteInvitationsDuringPractice)
                {
                    return AppResource.IDS_MUTE_INVITATIONS_DURING_PRACTICE_ON;
                }
                return AppResource.IDS_MUTE_INVITATIONS_DURING_PRACTICE_OFF;
            }
        }

         public string MoreMenuCaption
		{
			get
			{
                // The caption is the localized IDS_MORE prefixed with a fixed marker.
                return string.Format("～ {0}", AppResource.IDS_MORE);
			}
		}
    }
}
