using System;
using System.Globalization;
using NLog;

namespace BralaNex
{
	/// <summary>
	/// Small helpers shared by the models.
	/// </summary>
	public static class Utilities
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Writes an exception to the log.
		/// </summary>
		public static void LogException(Exception e) => Logger.Error(e);

		/// <summary>
		/// Gives the date and time in the text form SQLite sorts and compares.
		/// </summary>
		public static string ToStringSQLite(this DateTime date) =>
			date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
	}
}
