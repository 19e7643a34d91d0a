/*
 * Pairs the device details and the system details of one phone and derives a single OS version
 * string from them.
 */
using Zallano.Foundations.Common.Objects;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace XapDeploymentTool.WindowsPhoneUtilities
{
	public class PhoneDetails : XmlSerializableObject
	{
		private DeviceInfoDetails _deviceInfo;
		private SystemInfoDetails _sysInfo;

		[XmlIgnore]
		public string OSVersion
		{
			get
			{
				// A blank device string falls back to major.minor.build, so 8, 0 and 10211 give
				// "8.0.10211". Otherwise the device string is cut at its first dash, so
				// "8.10.12345-x" gives "8.10.12345".
				if (string.IsNullOrWhiteSpace(_deviceInfo.OSVersion))
				{
					return string.Format("{0}.{1}.{2}",
						_sysInfo.OSMajor,
						_sysInfo.OSMinor,
						_sysInfo.OSBuildNo);
				}
				else
				{
					int dashIndex = _deviceInfo.OSVersion.IndexOf('-');
					return dashIndex >= 0 ? _deviceInfo.OSVersion.Remove(dashIndex) : _deviceInfo.OSVersion;
				}
			}
		}

		public DeviceInfoDetails DeviceInfo { get { return _deviceInfo; } set { _deviceInfo = value; } }
		public SystemInfoDetails SystemInfo { get { return _sysInfo; } set { _sysInfo = value; } }

		public PhoneDetails()
		{
			_deviceInfo = new DeviceInfoDetails();
			_sysInfo = new SystemInfoDetails();
		}
	}
}
