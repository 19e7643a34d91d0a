/*
 * Bit flags for download kinds, combinable with bitwise OR.
 */
using System;

namespace XapDeploymentTool.Marketplace
{
    [Flags]
    public enum DownloadType
    {
        None = 0,
        URLDonwload = 0x00000001,
        FormatedDownload_LocaleUid = 0x00000002,
        /// <summary>
        /// All is 1 | 2, which equals 3.
        /// </summary>
        All = URLDonwload | FormatedDownload_LocaleUid
    }
}
