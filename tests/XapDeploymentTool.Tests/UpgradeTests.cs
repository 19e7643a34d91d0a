using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using XapDeploymentTool.Utilities;
using Xunit;

namespace XapDeploymentTool.Tests
{
    /// <summary>
    /// Mono's WCF finds the contract that App.config names by scanning the types of every loaded
    /// assembly, and that scan fails on XapDeploymentTool.exe, whose WPF types Mono cannot load.
    /// This declaration of the same configuration name, met first, lets the lookup end; the
    /// client's channel is still built from its own contract, UpgradeServiceSoap.
    /// </summary>
    [System.ServiceModel.ServiceContract(ConfigurationName = "Utilities.UpgradeService.UpgradeServiceSoap")]
    internal interface ConfiguredUpgradeContractName
    {
    }

    /// <summary>
    /// Upgrade as the program uses it, against a SOAP responder on the address of the test's
    /// App.config.
    /// </summary>
    public class UpgradeTests
    {
        private const string Page = "http://127.0.0.1/upgrade.html";

        /// <summary>
        /// Answers each operation with the given result, in the form the client reads, or with a
        /// SOAP fault when no version is given.
        /// </summary>
        private static LocalHttpServer StartService(string version)
        {
            return new LocalHttpServer(context =>
            {
                string request = new StreamReader(context.Request.InputStream).ReadToEnd();
                string operation = request.Contains("GetUpgradeWebPageURL") ? "GetUpgradeWebPageURL" : "GetCurrentVersion";
                string body = "<Body xmlns=\"http://tempuri.org/\"><" + operation + "Result xmlns=\"http://schemas.datacontract.org/2004/07/XapDeploymentTool.Utilities.UpgradeService\">" +
                    (operation == "GetCurrentVersion" ? version : Page) + "</" + operation + "Result></Body>";
                if (version == null)
                {
                    context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                    body = "<s:Fault><faultcode>s:Server</faultcode><faultstring>Service unavailable</faultstring></s:Fault>";
                }
                byte[] answer = Encoding.UTF8.GetBytes("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" + body + "</s:Body></s:Envelope>");
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(answer, 0, answer.Length);
            }, "http://127.0.0.1:48761/");
        }

        /// <summary>
        /// The async calls are made one after the other, as the program makes them: under Mono two
        /// at once on one client never complete.
        /// </summary>
        [Fact]
        public void PlainAndAsyncCallsReturnTheServicesAnswers()
        {
            using (StartService("2.1.0.5"))
            {
                var upgrade = new Upgrade();
                var versionEvent = new ManualResetEvent(false);
                var pageEvent = new ManualResetEvent(false);
                Version asyncVersion = null;
                string asyncPage = null;
                upgrade.GetCurrentVersionCompleted += (s, e) => { asyncVersion = e.CurrentVersion; versionEvent.Set(); };
                upgrade.GetUpgradeWebPageURLCompleted += (s, e) => { asyncPage = e.UpgradeWebPageURL; pageEvent.Set(); };

                Assert.Equal(new Version(2, 1, 0, 5), upgrade.GetCurrentVersion());
                Assert.Equal(Page, upgrade.GetUpgradeWebPageURL());
                upgrade.AsyncGetCurrentVersion();
                Assert.True(versionEvent.WaitOne(20000));
                upgrade.AsyncGetUpgradeWebPageURL();
                Assert.True(pageEvent.WaitOne(20000));

                Assert.Equal(new Version(2, 1, 0, 5), asyncVersion);
                Assert.Equal(Page, asyncPage);
            }
        }

        [Fact]
        public void AFailingServiceRaisesNoCompletedEvent()
        {
            using (LocalHttpServer service = StartService(null))
            {
                var upgrade = new Upgrade();
                bool raised = false;
                upgrade.GetCurrentVersionCompleted += (s, e) => raised = true;

                Assert.ThrowsAny<System.ServiceModel.CommunicationException>(() => upgrade.GetCurrentVersion());
                upgrade.AsyncGetCurrentVersion();
                for (int i = 0; i < 200 && service.RequestPaths.Count < 2; i++)
                {
                    Thread.Sleep(50);
                }
                Thread.Sleep(1000);

                Assert.Equal(2, service.RequestPaths.Count);
                Assert.False(raised);
            }
        }

        [Fact]
        public void AVersionTextThatIsNoVersionFails()
        {
            using (StartService("latest"))
            {
                Assert.Throws<ArgumentException>(() => new Upgrade().GetCurrentVersion());
            }
        }
    }
}
