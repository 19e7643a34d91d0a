/*
 * Wraps a SOAP client for an upgrade service that reports the current version and an upgrade web
 * page address. It offers blocking calls, and asynchronous ones whose results arrive as events.
 * Upgrade subscribes to the client's completion events once in its constructor and re-raises them
 * with its own argument types. WPFUpgrade subscribes to those events in turn and re-raises them
 * through a Dispatcher, so WPF_ handlers run on that dispatcher's thread.
 */
using System;
using XapDeploymentTool.Utilities.UpgradeService;
using System.Windows.Threading;

namespace XapDeploymentTool.Utilities
{
    public class Upgrade
    {
        public sealed class GetCurrentVersionEventArgs : EventArgs
        {
            public readonly Version CurrentVersion;

            public GetCurrentVersionEventArgs(Version version)
            {
                CurrentVersion = version;
            }

            public GetCurrentVersionEventArgs(string versionStr)
            {
                // The text must parse as a Version of two to four numbers; otherwise this throws,
                // in this case inside the completion handler.
                CurrentVersion = new Version(versionStr);
            }
        }

        public sealed class GetUpgradeWebPageURLEventArgs : EventArgs
        {
            public readonly string UpgradeWebPageURL;

            public GetUpgradeWebPageURLEventArgs(string upgradeWebPageURL)
            {
                UpgradeWebPageURL = upgradeWebPageURL;
            }
        }

        private UpgradeServiceSoapClient _upgradeServiceClient;


        public Upgrade()
        {
            _upgradeServiceClient = new UpgradeServiceSoapClient();
            _upgradeServiceClient.GetUpgradeWebPageURLCompleted += UpgradeServiceClient_UpgradeWebPageURLCompleted;
            _upgradeServiceClient.GetCurrentVersionCompleted += UpgradeServiceClient_GetCurrentVersionCompleted;
        }

        public void AsyncGetCurrentVersion()
        {
            _upgradeServiceClient.GetCurrentVersionAsync();
        }

        public Version GetCurrentVersion()
        {
            // Blocks until the service answers and throws if the answer doesn't parse as a
            // version.
            return new Version(_upgradeServiceClient.GetCurrentVersion());
        }

        private void UpgradeServiceClient_GetCurrentVersionCompleted(object sender, GetCurrentVersionCompletedEventArgs e)
        {
            if (GetCurrentVersionCompleted != null)
            {
                // Reading Result on a failed call throws, so errors are dropped and no event is
                // raised; a caller waiting for the event then never hears back.
                if (e.Error != null)
                    return;
                GetCurrentVersionCompleted(this, new GetCurrentVersionEventArgs(e.Result));
            }
        }


        public string GetUpgradeWebPageURL()
        {
            return _upgradeServiceClient.GetUpgradeWebPageURL();
        }

        public void AsyncGetUpgradeWebPageURL()
        {
            _upgradeServiceClient.GetUpgradeWebPageURLAsync();
        }

        private void UpgradeServiceClient_UpgradeWebPageURLCompleted(object sender, GetUpgradeWebPageURLCompletedEventArgs e)
        {
            if (GetUpgradeWebPageURLCompleted != null)
            {
                if (e.Error != null)
                    return;
                GetUpgradeWebPageURLCompleted(this, new GetUpgradeWebPageURLEventArgs(e.Result));
            }
        }

        public event EventHandler<GetCurrentVersionEventArgs> GetCurrentVersionCompleted;
        public event EventHandler<GetUpgradeWebPageURLEventArgs> GetUpgradeWebPageURLCompleted;
    }

    public class WPFUpgrade : Upgrade
    {
        private Dispatcher _dispatcher;

        public WPFUpgrade(Dispatcher dispatcher)
            : base()
        {
            if (dispatcher == null)
                throw new ArgumentNullException("dispatcher");
            _dispatcher = dispatcher;
            // These handlers receive every base completion, after the base class has already
            // dropped failed calls.
            GetCurrentVersionCompleted += WPFUpgrade_GetCurrentVersionCompleted;
            GetUpgradeWebPageURLCompleted += WPFUpgrade_GetUpgradeWebPageURLCompleted;
        }

        private void WPFUpgrade_GetUpgradeWebPageURLCompleted(object sender, GetUpgradeWebPageURLEventArgs e)
        {
            if (WPF_GetUpgradeWebPageURLCompleted != null)
            {
                // Dispatcher.Invoke runs the handlers on the dispatcher's thread and blocks the
                // raising thread until they finish.
                _dispatcher.Invoke(WPF_GetUpgradeWebPageURLCompleted, this, e);
            }
        }

        private void WPFUpgrade_GetCurrentVersionCompleted(object sender, GetCurrentVersionEventArgs e)
        {
            if (WPF_GetCurrentVersionCompleted != null)
            {
                _dispatcher.Invoke(WPF_GetCurrentVersionCompleted, this, e);
            }
        }

        public event EventHandler<GetCurrentVersionEventArgs> WPF_GetCurrentVersionCompleted;
        public event EventHandler<GetUpgradeWebPageURLEventArgs> WPF_GetUpgradeWebPageURLCompleted;
    }
}
