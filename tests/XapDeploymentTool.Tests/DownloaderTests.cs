/*
 * Runs URLDownloader and LocaleUidDownloader against a LocalHttpServer. The tests cover a blocking
 * download, a background one with progress, a cancel in the middle, a cancel after the last read,
 * and addresses built from a locale and an ID. WaitFor polls IsCompleted for about 10 seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using XapDeploymentTool.Marketplace;
using XapDeploymentTool.Marketplace.Zune;
using Xunit;

namespace XapDeploymentTool.Tests
{
    public class DownloaderTests
    {
        /// <summary>
        /// 25000 bytes counting 0 to 255 over and over, large enough to arrive in several reads.
        /// </summary>
        private static readonly byte[] Body = Enumerable.Range(0, 25000).Select(i => (byte)i).ToArray();

        /// <summary>
        /// Carries a download type and its parameters into PerformDownload; DownloadRequired is
        /// always true and PutDownload ignores the path.
        /// </summary>
        private sealed class Download : IDownloadRequired
        {
            public DownloadType DownloadType { get; set; }
            public string[] DownloadParams { get; set; }
            public bool DownloadRequired { get { return true; } }
            public void PutDownload(string filePath) { }
        }

        /// <summary>
        /// ContentLength64 is set before writing, so the response carries the total size in its
        /// Content-Length header.
        /// </summary>
        private static void Send(HttpListenerContext context, byte[] body)
        {
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        private static void WaitFor(IDownloader downloader)
        {
            for (int i = 0; i < 1000 && !downloader.IsCompleted; i++)
            {
                Thread.Sleep(10);
            }
            Assert.True(downloader.IsCompleted);
        }

        [Fact]
        public void DownloadsAFileAndReportsWhereItLies()
        {
            using (var server = new LocalHttpServer(context => Send(context, Body)))
            using (var downloader = new URLDownloader())
            {
                DownloaderCompletedEventArgs completed = null;
                downloader.Completed += (s, e) => completed = e;

                // Blocks until the file is written and returns its path.
                string file = downloader.PerformDownload(new Download { DownloadType = DownloadType.URLDonwload, DownloadParams = new[] { server.Address + "files/a.bin" } });

                Assert.Equal(Body, File.ReadAllBytes(file));
                Assert.Equal(file, completed.ResultFilePath);
                // The test expects TargetURL to carry only the path of the request.
                Assert.Equal("/files/a.bin", completed.TargetURL);
                Assert.Equal(file, downloader.ResultFilePath);
                // A URLDownloader takes only URLDonwload requests with a URL, and throws
                // ArgumentException for another type or an empty parameter list.
                Assert.Throws<ArgumentException>(() => downloader.PerformDownload(new Download { DownloadType = DownloadType.FormatedDownload_LocaleUid, DownloadParams = new[] { server.Address } }));
                Assert.Throws<ArgumentException>(() => downloader.PerformDownload(new Download { DownloadType = DownloadType.URLDonwload, DownloadParams = new string[0] }));
                File.Delete(file);
            }
        }

        [Fact]
        public void DownloadsInTheBackgroundWithProgress()
        {
            using (var server = new LocalHttpServer(context => Send(context, Body)))
            using (var downloader = new URLDownloader())
            {
                var progress = new List<long>();
                long contentLength = 0;
                DownloaderCompletedEventArgs completed = null;
                downloader.Completed += (s, e) => completed = e;

                downloader.PerformDownloadAsync(server.Address + "b.bin", state => { contentLength = state.ContentLength; progress.Add(state.DownloadedLength); });
                WaitFor(downloader);

                Assert.Equal(Body.Length, contentLength);
                // The callback reports 0 bytes before any data arrives and the full 25000 bytes at
                // the end, and ContentLength matches the header.
                Assert.Equal(0, progress.First());
                Assert.Equal(Body.Length, progress.Last());
                Assert.Equal(Body, File.ReadAllBytes(completed.ResultFilePath));
                File.Delete(completed.ResultFilePath);
            }
        }

        [Fact]
        public void ACancelledDownloadLeavesNoFile()
        {
            var gate = new ManualResetEvent(false);
            // The server sends 10240 bytes, flushes them, then holds the response open until the
            // gate opens or 10 seconds pass, so the cancel lands in the middle of the download.
            using (var server = new LocalHttpServer(context =>
            {
                context.Response.ContentLength64 = Body.Length;
                context.Response.OutputStream.Write(Body, 0, 10240);
                context.Response.OutputStream.Flush();
                gate.WaitOne(10000);
                context.Response.OutputStream.Write(Body, 10240, Body.Length - 10240);
            }))
            using (var downloader = new URLDownloader())
            {
                bool completedRaised = false;
                string tempFile = null;
                Exception secondStart = null;
                downloader.Completed += (s, e) => completedRaised = true;
                // Cancel throws when nothing is running.
                Assert.Throws<InvalidOperationException>(() => downloader.Cancel());

                downloader.PerformDownloadAsync(server.Address + "c.bin", state =>
                {
                    tempFile = state.TargetFilePath;
                    // The first report with data is the moment to act; earlier reports only record
                    // the temporary file path.
                    if (state.DownloadedLength > 0)
                    {
                        // A second start while busy must throw and send no request, as
                        // RequestPaths later shows only /c.bin.
                        secondStart = Record.Exception(() => downloader.PerformDownloadAsync(server.Address + "d.bin", null));
                        downloader.Cancel();
                        // The gate opens after Cancel, so the server can finish and close its
                        // response.
                        gate.Set();
                    }
                });
                WaitFor(downloader);

                // A cancelled download raises no Completed event, leaves ResultFilePath null and
                // deletes its temporary file.
                Assert.False(completedRaised);
                Assert.Null(downloader.ResultFilePath);
                Assert.False(File.Exists(tempFile));
                Assert.IsType<InvalidOperationException>(secondStart);
                Assert.Equal(new[] { "/c.bin" }, server.RequestPaths);
            }
        }

        [Fact]
        public void ACancelAfterTheLastReadLeavesTheNextDownloadWhole()
        {
            using (var server = new LocalHttpServer(context => Send(context, Body)))
            using (var downloader = new URLDownloader())
            {
                // This cancel comes after the last byte, so the first download still leaves a
                // result file, and the cancel must not carry over into the next download.
                downloader.PerformDownloadAsync(server.Address + "a.bin", state =>
                {
                    if (state.DownloadedLength == Body.Length)
                    {
                        downloader.Cancel();
                    }
                });
                WaitFor(downloader);
                File.Delete(downloader.ResultFilePath);

                downloader.PerformDownloadAsync(server.Address + "b.bin", null);
                WaitFor(downloader);

                // The second download must arrive whole, which shows that the late cancel did not
                // reach it.
                Assert.Equal(Body, File.ReadAllBytes(downloader.ResultFilePath));
                File.Delete(downloader.ResultFilePath);
            }
        }

        [Fact]
        public void LocaleUidDownloadsFillTheLocaleAndIdIntoTheAddress()
        {
            using (var server = new LocalHttpServer(context => Send(context, Body)))
            using (var downloader = new LocaleUidDownloader("de-DE"))
            {
                // The first parameter is a format string, with {0} for the locale and {1} for the
                // ID; here it yields /de-DE/image/1234.
                var download = new Download { DownloadType = DownloadType.FormatedDownload_LocaleUid, DownloadParams = new[] { server.Address + "{0}/image/{1}", "1234" } };

                // The blocking call and the background call each make one request to the same
                // address.
                File.Delete(downloader.PerformDownload(download));
                downloader.PerformDownloadAsync(download, null);
                WaitFor(downloader);

                Assert.Equal(Body, File.ReadAllBytes(downloader.ResultFilePath));
                Assert.Equal(new[] { "/de-DE/image/1234", "/de-DE/image/1234" }, server.RequestPaths);
                // A format without an ID, or a request of another type, throws ArgumentException.
                Assert.Throws<ArgumentException>(() => downloader.PerformDownload(new Download { DownloadType = DownloadType.FormatedDownload_LocaleUid, DownloadParams = new[] { "{0}" } }));
                Assert.Throws<ArgumentException>(() => downloader.PerformDownload(new Download { DownloadType = DownloadType.URLDonwload, DownloadParams = new[] { server.Address, "x" } }));
                File.Delete(downloader.ResultFilePath);
            }
        }
    }
}
