/*
 * Gathers configuration key strings as constants so every caller uses the same spelling.
 */
namespace XapDeploymentTool.Utilities
{
    /// <summary>
    /// Being const, these values are compiled into each caller, so changing one needs a rebuild of
    /// those callers too.
    /// </summary>
    public static class ConfigKeyNames
    {
        public const string EnableWindowGlassEffect = "EnableWindowGlassEffect";

        public const string AutoDownloadFromQualifiedMarketplace = "AutoDownloadFromQualifiedMarketplace";

        public const string AppRecoveryContinueWhenExceptionHappened = "AppRecoveryContinueWhenExceptionHappened";

        public const string ConnectWithZuneNotRunning = "ConnectWithZuneNotRunning";

        public const string WriteXapFileInfoIntoPhone = "WriteXapFileInfoIntoPhone";

        public const string ReadXapFileInfoFromPhone = "ReadXapFileInfoFromPhone";

        public const string AutoCrackXap = "AutoCrackXap";

        public const string QueryDetailedDeviceInfo = "QueryDetailedDeviceInfo";

        /// <summary>
        /// The value, not the constant's name, is the key text, and the value ends in "Id".
        /// </summary>
        public const string DisplayLanguageID = "DisplayLanguageId";

        public const string OnlyInstallHigherVersion = "OnlyInstallHigherVersion";

        public const string BackupUnknownXapFiles = "BackupUnknownXapFiles";
    }
}
