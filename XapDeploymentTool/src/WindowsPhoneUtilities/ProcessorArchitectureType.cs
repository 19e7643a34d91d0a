/*
 * Architecture codes; Intel, not Unknown, is the zero default.
 */
namespace XapDeploymentTool.WindowsPhoneUtilities
{
	public enum ProcessorArchitectureType
	{
		Intel = 0,
		Mips = 1,
		Alpha = 2,
		PowerPC = 3,
		ShX = 4,
		Arm = 5,
		Ia64 = 6,
		Alpha64 = 7,
		Unknown = 0xffff
	}
}
