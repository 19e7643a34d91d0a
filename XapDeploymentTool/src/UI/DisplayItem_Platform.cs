using System;
using System.Linq;
using Microsoft.SmartDevice.Connectivity;

namespace XapDeploymentTool.UI
{
	/// <summary>
	/// A platform as a platform picker shows it: its name, and the platform it stands for.
	/// </summary>
	public class DisplayItem_Platform
	{
		private readonly Platform _platform;

		private DisplayItem_Platform(Platform platform)
		{
			_platform = platform;
		}

		public string Name
		{
			get { return _platform.Name; }
		}

		public override string ToString()
		{
			return Name;
		}

		public static DisplayItem_Platform[] GetDisplayItemsFromPlatforms(Platform[] platformArray)
		{
			if (platformArray == null)
			{
				throw new ArgumentNullException("platformArray");
			}
			return platformArray.Select(platform => new DisplayItem_Platform(platform)).ToArray();
		}

		public static Platform ConvertToPlatform(DisplayItem_Platform displayItem)
		{
			return displayItem == null ? null : displayItem._platform;
		}
	}
}
