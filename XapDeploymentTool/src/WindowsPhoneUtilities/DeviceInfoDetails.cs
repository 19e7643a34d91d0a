/*
 * Property bag describing a connected device, serializable as XML. PhoneDetails uses its
 * OSVersion, when that is not blank, in place of the numbers in SystemInfoDetails. OS is
 * OSType.None until it is set.
 */
using Zallano.Foundations.Common.Objects;

namespace XapDeploymentTool.WindowsPhoneUtilities
{
	public class DeviceInfoDetails : XmlSerializableObject
	{
		#region Properties
		public bool DeviceConnected { get; set; }
		public string EndpointID { get; set; }
		public bool IsAcquired { get; set; }
		public string KITLName { get; set; }
		public string Make { get; set; }
		public string MobileOperator { get; set; }
		public string Model { get; set; }
		public string ModelId { get; set; }
		public string Name { get; set; }
		public OSType OS { get; set; }
		public string OSVersion { get; set; }
		public string PnPPath { get; set; }
		public string UniqueIdentifier { get; set; }
		#endregion
	} 
}
