using System;

namespace LanbeLio.Utilities
{
	public static class DateFunctions
	{
		///<summary>Translates date stored in registry (e.g. 20130904234210 aka yyyyMMddHHmmss) into DateTime</summary>
		///<remarks>If string is empty/null or not 14 characters long, returns default(DateTime).</remarks>
		public static DateTime ConvertStringToDateTime(string registryValue)
		{
			// The fallback is DateTime.MinValue with Unspecified kind, unlike parsed values, which
			// are Utc.
			DateTime returnValue = new DateTime();
			if (!string.IsNullOrWhiteSpace(registryValue))
			{
			    if (registryValue.Length == 14)
			    {
					// "20130904234210" gives 2013-09-04 23:42:10 UTC. Non-digits or out-of-range
					// parts such as month 13 throw instead of returning the default.
					returnValue = 
						new DateTime(
							Int32.Parse(registryValue.Substring(0, 4)),
							Int32.Parse(registryValue.Substring(4, 2)),
							Int32.Parse(registryValue.Substring(6, 2)),
							Int32.Parse(registryValue.Substring(8, 2)),
							Int32.Parse(registryValue.Substring(10, 2)),
							Int32.Parse(registryValue.Substring(12, 2)),
							DateTimeKind.Utc
					);
				}
			}

			return returnValue;
		}
	}
}
