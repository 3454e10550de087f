/*
 * Decodes Base64 text as UTF-8, and returns an empty string on any exception, such as malformed
 * Base64.
 */
using System;
using System.Text;

namespace PelriRio.Utils
{
	public  class Base64
	{
		/// <summary>
		/// Base64 字符串转成字符串
		/// </summary>
		public  string Base64StringToString(string inputStr)
		{
			try
			{
				var encodedDataAsBytes = Convert.FromBase64String(inputStr);

				Encoding encoding = Encoding.UTF8;
				return encoding.GetString(encodedDataAsBytes);

			}
			catch (Exception)
			{

				return "";
			}

		}
	}
}
