/*
 * Runs a small HTTP server on the loopback address for tests: a background thread takes each
 * request, records its path and hands it to the thread pool, where the caller's delegate writes
 * the answer. Dispose closes the listener, and the next accept then throws and ends the thread.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace XapDeploymentTool.Tests
{
    /// <summary>
    /// Serves the test's own answers on 127.0.0.1 and records the requests' paths.
    /// </summary>
    public sealed class LocalHttpServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Action<HttpListenerContext> _respond;

        /// <summary>
        /// Listens on the address, or on a free port of 127.0.0.1 when none is given.
        /// </summary>
        public LocalHttpServer(Action<HttpListenerContext> respond, string address = null)
        {
            if (address == null)
            {
                // Port 0 makes the OS choose a free port; the probe is stopped before HttpListener
                // binds the same port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
                probe.Stop();
            }
            Address = address;
            _respond = respond;
            _listener.Prefixes.Add(Address);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Address { get; private set; }

        /// <summary>
        /// The accept thread adds to this list while the test reads it, so additions are locked on
        /// the list.
        /// </summary>
        public List<string> RequestPaths = new List<string>();

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    // GetContext throws once Dispose has closed the listener, which ends the
                    // serving thread.
                    return;
                }
                lock (RequestPaths)
                {
                    RequestPaths.Add(context.Request.Url.AbsolutePath);
                }
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        _respond(context);
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                        // If the delegate throws, aborting drops the connection, so the client
                        // gets an error instead of a half-written answer.
                        context.Response.Abort();
                    }
                });
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
