/*
 * Gives the settings-more popup a version string such as "1.4 / 27", rebuilt from the platform
 * version service each time it is read.
 */
using System;
using OneLineDrawingDuel.DependencyServices;
using OneLineDrawingDuel.Model;
using OneLineDrawingDuel.ViewModel;
using Xamarin.Forms;

namespace OneLineDrawingDuel.GUI.Dialog
{
    public class DialogSettingsMoreViewModel : ViewModelBase
    {
        public string Version
		{
			get
			{
                return string.Format("{0} / {1}", DependencyService.Get<IVersionInfo>().GetVersion(), DependencyService.Get<IVersionInfo>().GetBuildNumber());
			}
		}
    }
}
