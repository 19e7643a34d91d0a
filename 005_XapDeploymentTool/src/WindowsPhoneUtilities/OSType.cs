namespace XapDeploymentTool.WindowsPhoneUtilities
{
	/// <summary>
	/// Numbering starts at one, so zero matches no named member.
	/// </summary>
	public enum OSType
	{
		MAINOS = 1,
		SLDR = 2,
		COLDBOOT = 3
	}
}
