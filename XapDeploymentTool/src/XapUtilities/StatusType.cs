/*
 * Status values and runtime kinds, each starting at None, which equals zero.
 */
namespace XapDeploymentTool.XapUtilities
{
    public enum StatusType
    {
        None = 0,
        /// <summary>
        /// Members count upward from None, so Disposing is 1 and Failed is 10.
        /// </summary>
        Disposing,
        Loading,
        Checking,
        Installing,
        Updating,
        Uninstalling,
        Installed,
        Downloading,
        Resigning,
        Failed
    }

    public enum RuntimeType
    {
        None = 0,
        Unknown,
        Silverlight,
        XNA
    }
}
