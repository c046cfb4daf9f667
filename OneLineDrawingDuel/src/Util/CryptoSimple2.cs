/*
 * Turns a string into URL-friendly Base64 text in which every UTF-8 byte is followed by a random
 * byte, and reverses that. The socket code runs outgoing and incoming messages through it, so both
 * sides must use the same layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace OneLineDrawingDuel.Util
{
	internal class CryptoSimple2
	{
		public static string Encode(string message)
		{
			var messageBytes = System.Text.Encoding.UTF8.GetBytes(message);

			List<byte> messageBytesObscured = new List<byte>(messageBytes.Length * 2);
			foreach (var b in messageBytes)
			{
				messageBytesObscured.Add(b);
				// The filler byte lies in 32..244; Decode drops it by keeping only the even
				// positions.
				messageBytesObscured.Add((byte)Random.Next(32, 245));
			}

			messageBytes = messageBytesObscured.ToArray();
			return Convert.ToBase64String(messageBytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
		}

		public static string Decode(string message)
		{
			System.Text.StringBuilder correctedBase64StringBuilder = new StringBuilder(message);
			correctedBase64StringBuilder.Replace('_', '/').Replace('-', '+');

			// Restore the padding that TrimEnd removed: "hi" gives 4 bytes, which is 8 Base64
			// chars ending in "==", trimmed to 6; 6 % 4 = 2, so "==" is appended again.
			switch (message.Length % 4)
			{
				case 2:
					correctedBase64StringBuilder.Append("==");
					break;
				case 3:
					correctedBase64StringBuilder.Append("=");
					break;
				default:
					break;
			}

			string correctedBase64String = correctedBase64StringBuilder.ToString();
			var messageBytes = Convert.FromBase64String(correctedBase64String);

			List<byte> messageBytesFiltered = new List<byte>(messageBytes.Length / 2 + 1);

			bool isValid = true;
			foreach(var b in messageBytes)
			{
				if (isValid)
				{
					messageBytesFiltered.Add(b);
				}
				isValid = !isValid;
			}

			var messageBytesFilteredArray = messageBytesFiltered.ToArray();
			return Encoding.UTF8.GetString(messageBytesFilteredArray, 0, messageBytesFilteredArray.Length);
		}

		public static readonly Random Random = new Random((int)DateTime.Now.Ticks);
	}
}
