/*
 * Plain set of system readings for a phone, with no logic. PhoneDetails builds its fallback OS
 * version from OSMajor, OSMinor and OSBuildNo. Unlike the other detail types, this class does not
 * derive from XmlSerializableObject.
 */
using System;

namespace XapDeploymentTool.WindowsPhoneUtilities
{
	public class SystemInfoDetails
	{
		#region Properties
		public byte ACLineStatus { get; set; }
		public Int32 AvailPageFile { get; set; }
		public Int32 AvailPhys { get; set; }
		public Int32 AvailVirtual { get; set; }
		public byte BackupBatteryFlag { get; set; }
		public Int32 BackupBatteryFullLifetime { get; set; }
		public byte BackupBatteryLifePercent { get; set; }
		public Int32 BackupBatteryLifetime { get; set; }
		public byte BatteryFlag { get; set; }
		public Int32 BatteryFullLifetime { get; set; }
		public byte BatteryLifePercent { get; set; }
		public Int32 BatteryLifetime { get; set; }
		public DateTime CurrentTime { get; set; }
		/// <summary>
		/// Holds InstructionSetType.Unknown until set, because Unknown is zero.
		/// </summary>
		public InstructionSetType InstructionSet { get; set; }
		public Int32 NumberOfProcessors { get; set; }
		public Int32 OSBuildNo { get; set; }
		public Int32 OSMajor { get; set; }
		public Int32 OSMinor { get; set; }
		public Int32 PageSize { get; set; }
		/// <summary>
		/// Holds Intel until set, because Intel is the zero value of ProcessorArchitectureType.
		/// </summary>
		public ProcessorArchitectureType ProcessorArchitecture { get; set; }
		public Int32 SystemDefaultLocaleId { get; set; }
		public Int32 TotalPageFile { get; set; }
		public Int32 TotalPhys { get; set; }
		public Int32 TotalVirtual { get; set; }
		#endregion
	}
}
