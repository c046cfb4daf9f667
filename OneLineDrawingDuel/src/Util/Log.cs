/*
 * Keeps a debug log as one growing string in the application's persisted properties under a single
 * key, written only while LOGTOFILE is set.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Text;

using Xamarin.Forms;

#pragma warning disable CS1591

namespace OneLineDrawingDuel.Util
{
	public class Log
	{
		private static readonly string LOG_KEY = "_log_";

		public static bool LOGTOFILE = false;

		/// <summary>
		/// Conditional on DEBUG, so calls to this method are dropped from builds without that
		/// symbol.
		/// </summary>
		[Conditional("DEBUG")]
		public static void WriteLine(string text)
		{
			if (Log.LOGTOFILE)
			{
				var logText = "";
				object lastLog;
				if (Application.Current.Properties.TryGetValue(LOG_KEY, out lastLog))
				{
					logText = (string)lastLog;
				}
				var sb = new StringBuilder(logText);
				// Each line reads timestamp | [thread id] | text and is appended to the whole
				// stored log, which is then written back and saved.
				sb.AppendLine(string.Format("{0} | [{1}] | {2}", DateTime.Now.ToString("yyyy-MM-dd/HH:mm:ss.fffffff"), Thread.CurrentThread.ManagedThreadId, text));

				Application.Current.Properties[LOG_KEY] = sb.ToString();
				Application.Current.SavePropertiesAsync();
			}
		}

		public static void DumpLog(string filter = "")
		{
			object logText;
			if (Log.LOGTOFILE)
			{
				if (Application.Current.Properties.TryGetValue(LOG_KEY, out logText))
				{
					var lines = ((string)logText).Split('\n');
					foreach (var line in lines)
					{
						if (!string.IsNullOrEmpty(filter))
						{
							if (line.ToLowerInvariant().Contains(filter.ToLowerInvariant()))
							{
							}
						}
					}
				}
			}
		}

		public static void ClearLog()
		{
			// Removes the stored log and persists the removal.
			Application.Current.Properties.Remove(LOG_KEY);
			Application.Current.SavePropertiesAsync();
		}

	}
}
