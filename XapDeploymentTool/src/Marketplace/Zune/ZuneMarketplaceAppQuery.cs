using System;
using System.Configuration;
using System.IO;
using System.Xml;

namespace XapDeploymentTool.Marketplace.Zune
{
    /// <summary>
    /// Asks the marketplace catalog for an app. The catalog address is the MarketplaceAppQueryURL
    /// application setting, a format with {0} for the locale and {1} for the app's product id.
    /// </summary>
    public class ZuneMarketplaceAppQuery : IDisposable
    {
        private const string AppQueryURLSetting = "MarketplaceAppQueryURL";
        private URLDownloader _downloader = new URLDownloader();

        /// <summary>
        /// Downloads the catalog's answer for the app and parses it as an Atom feed; null when the
        /// answer is not a feed.
        /// </summary>
        public XmlNodeFeed QueryByAppID(string locale, Guid appGuid)
        {
            string urlFormat = ConfigurationManager.AppSettings[AppQueryURLSetting];
            if (string.IsNullOrWhiteSpace(urlFormat))
            {
                throw new ConfigurationErrorsException(string.Format("The setting \"{0}\" is missing.", AppQueryURLSetting));
            }
            string answerFile = _downloader.PerformDownload(string.Format(urlFormat, locale, appGuid.ToString("B").ToUpper()));
            try
            {
                using (XmlReader xmlReader = XmlReader.Create(answerFile))
                {
                    xmlReader.MoveToContent();
                    return XmlNodeFeed.GetFeed(xmlReader);
                }
            }
            finally
            {
                File.Delete(answerFile);
            }
        }

        public void Dispose()
        {
            if (_downloader != null)
            {
                _downloader.Dispose();
                _downloader = null;
            }
        }
    }
}
