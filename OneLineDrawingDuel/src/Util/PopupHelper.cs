/*
 * Wraps the Rg popup navigation stack: it closes every popup only when some are open, pushes a
 * popup with animation after an optional clear, and removes a given popup while ignoring any
 * exception from the removal.
 */
using System;
using System.Threading.Tasks;

using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;

using System.Linq;
using Rg.Plugins.Popup.Enums;

namespace OneLineDrawingDuel.Util
{
	internal static class PopupHelper
	{
		public static async Task CloseAllPopup()
		{
			if (PopupNavigation.Instance.PopupStack.Any())
				await PopupNavigation.Instance.PopAllAsync(true);
		}

		public static async Task ShowPopup(PopupPage dialog, bool closeAllBefore = false)
		{
			if (closeAllBefore)
			{
				await CloseAllPopup();
			}

			await PopupNavigation.Instance.PushAsync(dialog, true);
		}

		public static async Task HidePopup(PopupPage dialog)
		{
			try
			{
				await PopupNavigation.Instance.RemovePageAsync(dialog, true);
			}
			catch (Exception){}
		}
	}
}
