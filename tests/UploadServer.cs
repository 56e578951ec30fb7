/*
 * Serves HTTP on a free loopback port and records each request URL, unescaped, in mRequests,
 * answering with an empty response. Tests poll the queue, since requests are handled on the
 * listener's thread.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;

namespace Tests
{
    // A server on this machine that answers every request and keeps its URL: where reports arrive.
    class UploadServer : IDisposable
    {
        private HttpListener mListener = new HttpListener();
        public readonly ConcurrentQueue<string> mRequests = new ConcurrentQueue<string>();
        public readonly string Url;

        public UploadServer()
        {
            // Port 0 makes the system pick a free port. That listener is stopped so that
            // HttpListener can bind the same URL.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            mListener.Prefixes.Add(Url);
            mListener.Start();
            mListener.BeginGetContext(Answer, null);
        }

        /// <summary>
        /// Each callback re-arms BeginGetContext, so requests are taken one after another. After
        /// Dispose closes the listener, EndGetContext throws ObjectDisposedException, which ends
        /// the loop.
        /// </summary>
        private void Answer(IAsyncResult result)
        {
            try
            {
                HttpListenerContext context = mListener.EndGetContext(result);
                // Unescaping lets tests match query text such as "type=BadConnect" and file paths
                // directly.
                mRequests.Enqueue(Uri.UnescapeDataString(context.Request.Url.ToString()));
                context.Response.Close();
                mListener.BeginGetContext(Answer, null);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public void Dispose()
        {
            mListener.Close();
        }
    }
}
