/*
 * Instruction set codes held by SystemInfoDetails.InstructionSet; Unknown is zero, so an unset
 * property holds it.
 */
namespace XapDeploymentTool.WindowsPhoneUtilities
{
	public enum InstructionSetType
	{
		Unknown = 0,
		X86 = 0x00010001,
		MipsII = 0x01020000,
		MipsIIfp = 0x01020001,
		MipsIV = 0x01030000,
		MipsIVfp = 0x01030001,
		Sh4 = 0x04020001,
		Armv4 = 0x05010000,
		Armv4fp = 0x05010001,
		Armv4i = 0x05020000,
		Armv4ifp = 0x05020001,
		Armv4t = 0x05030000,
		Armv4tfp = 0x05030001
	}
}
