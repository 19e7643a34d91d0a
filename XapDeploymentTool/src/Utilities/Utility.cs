/*
 * Formats a byte count using the largest fitting unit: whole bytes, whole kilobytes, or megabytes
 * with two decimals.
 */
using System;

namespace XapDeploymentTool.Utilities
{
	public static class Utility
	{
		public static string GetDisplaySizeString(long size)
		{
			if (size == 0)
				return "n/a B";
			// For example, 3000 bytes is about 0.00286 MB, which is under 1, so it becomes 2.93 KB
			// and shows as "3 KB".
			double displaySize = Convert.ToDouble(size) / 1024.0 / 1024.0;
			if (displaySize < 1.0) //Less than 1MB
			{
				displaySize *= 1024.0; //in KB
				if (displaySize < 1)
				{
					displaySize *= 1024.0; //in Bytes
					return displaySize.ToString("0 B");
				}
				return displaySize.ToString("0 KB");
			}
			else
			{
				return displaySize.ToString("0.00 MB");
			}
		}
	}
}
