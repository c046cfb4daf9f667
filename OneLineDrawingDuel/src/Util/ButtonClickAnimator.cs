/*
 * Gives button feedback by playing the click sound and, for a visual element, shrinking it to 0.1
 * scale and bouncing it back to full size over 250 ms; any exception is ignored.
 */
using System;

using Xamarin.Forms;

using OneLineDrawingDuel.Model;

#pragma warning disable CS1591

namespace OneLineDrawingDuel.Util
{
	internal static class ButtonClickAnimator
	{
		internal static void Click(object sender, string functionNameForErrorReport = "")
		{
			try
			{
				Audio.Instance.PlaySound(Audio.SOUNDS.CLICK);

				if (sender != null)
				{
					var view = sender as VisualElement;
					if (view != null)
					{
						view.Scale = 0.1;
						view.ScaleTo(1, 250, Easing.BounceOut);
					}
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
