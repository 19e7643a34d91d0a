namespace XapDeploymentTool.WindowsPhoneUtilities
{
	/// <summary>
	/// The phone's OS; None is the value of details whose OS was never set.
	/// </summary>
	public enum OSType
	{
		None = 0,
		MAINOS = 1,
		SLDR = 2,
		COLDBOOT = 3
	}
}
