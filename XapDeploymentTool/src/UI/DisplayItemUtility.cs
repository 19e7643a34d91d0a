/*
 * Extension methods that turn device and platform arrays into display-item arrays, and single
 * display items back into a device or platform. Each method passes its argument straight to a
 * static conversion method on the matching display-item type, so these add only the extension-call
 * syntax.
 */
using Microsoft.SmartDevice.Connectivity;

namespace XapDeploymentTool.UI
{
	public static class DisplayItemUtility
	{
		public static DisplayItem_Device[] ToDisplayItems(this Device[] deviceArray)
		{
			return DisplayItem_Device.GetDisplayItemsFromDevices(deviceArray);
		}

		public static DisplayItem_Platform[] ToDisplayItems(this Platform[] platformArray)
		{
			return DisplayItem_Platform.GetDisplayItemsFromPlatforms(platformArray);
		}

		public static Device ToDevice(this DisplayItem_Device displayItem)
		{
			return DisplayItem_Device.ConvertToDevice(displayItem);
		}

		public static Platform ToPlatform(this DisplayItem_Platform displayItem)
		{
			return DisplayItem_Platform.ConvertToPlatform(displayItem);
		}
	}
}
