using System;
using System.Linq;
using Microsoft.SmartDevice.Connectivity;

namespace XapDeploymentTool.UI
{
	/// <summary>
	/// A phone as a phone picker shows it: its name, and the device it stands for.
	/// </summary>
	public class DisplayItem_Device
	{
		private readonly Device _device;

		private DisplayItem_Device(Device device)
		{
			_device = device;
		}

		public string Name
		{
			get { return _device.Name; }
		}

		public override string ToString()
		{
			return Name;
		}

		public static DisplayItem_Device[] GetDisplayItemsFromDevices(Device[] deviceArray)
		{
			if (deviceArray == null)
			{
				throw new ArgumentNullException("deviceArray");
			}
			return deviceArray.Select(device => new DisplayItem_Device(device)).ToArray();
		}

		public static Device ConvertToDevice(DisplayItem_Device displayItem)
		{
			return displayItem == null ? null : displayItem._device;
		}
	}
}
