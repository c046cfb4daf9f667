/*
 * Vibrates for the given milliseconds only when the user setting allows it and the platform is not
 * iOS; errors are ignored.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using static OneLineDrawingDuel.Model.DataBag;

namespace OneLineDrawingDuel.Util
{
	internal class Vibrator
	{
		public static void Vibrate(double msec)
		{
			try
			{
				if (Instance.Settings.Data.Vibration)
				{
					if(Device.RuntimePlatform != Device.iOS)
						Xamarin.Essentials.Vibration.Vibrate(msec);
				}
			}
			catch (Exception){}
		}
	}
}
