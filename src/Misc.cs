using System;

namespace VaultLib
{
	/// <summary>
	/// Converts file sizes to and from the readable form shown in the file lists.
	/// </summary>
	public class Misc
	{
		private static readonly string[] _units = new string[] {"bytes", "KB", "MB", "GB", "TB"};

		/// <summary>
		/// Gives a size in readable form, such as "900 bytes", "2 KB" or "1.5 MB".
		/// </summary>
		/// <param name="size">the size in bytes</param>
		/// <returns>the size with the largest unit that keeps it at 1 or more</returns>
		public static string GetPrettyFileSize(long size)
		{
			double value = size;
			int unit = 0;
			while (Math.Abs(value) >= 1024 && unit < _units.Length - 1)
			{
				value /= 1024;
				unit++;
			}
			return value.ToString(unit == 0 ? "0" : "0.##") + " " + _units[unit];
		}

		/// <summary>
		/// Reads back a size written by GetPrettyFileSize.
		/// </summary>
		/// <param name="pretty">the readable size</param>
		/// <returns>the size in bytes, or 0 when the text is not a size</returns>
		public static long GetSizeFromPretty(string pretty)
		{
			string[] parts = (pretty == null) ? new string[0] : pretty.Trim().Split(' ');
			double value;
			if (parts.Length != 2 || !double.TryParse(parts[0], out value))
			{
				return 0;
			}
			int unit = Array.IndexOf(_units, parts[1]);
			if (unit < 0)
			{
				return 0;
			}
			return (long)Math.Round(value * Math.Pow(1024, unit));
		}
	}
}
