/*
 * Subclasses supply GetResponse; this base holds the URI, method, header fields, header collection
 * and request body. It follows the standard dispose pattern: Dispose marks the object disposed and
 * suppresses finalization, and ThrowIfDisposed lets subclasses refuse use afterwards.
 */
using System;
using System.Net;

namespace Rebar.Util.Net
{
    /// <summary>The base of the platform web requests: what to send, and the response that comes back.</summary>
    internal abstract class RebarWebRequest : IDisposable
    {
        protected RebarWebRequest(string requestUri)
        {
            // The Uri constructor throws on a null or malformed string, so a bad address fails at
            // construction.
            RequestUri = new Uri(requestUri);
            ContentLength = -1;
            Headers = new WebHeaderCollection();
        }

        public Uri RequestUri { get; private set; }
        public string Method { get; set; }
        public string ContentType { get; set; }
        public string UserAgent { get; set; }
        public string Host { get; set; }
        public long ContentLength { get; set; }
        public string Accept { get; set; }
        public WebHeaderCollection Headers { get; private set; }
        public byte[] RequestData { get; set; }

        protected bool Disposed { get; private set; }

        public abstract RebarWebResponse GetResponse();

        protected void ThrowIfDisposed()
        {
            if (Disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Overrides should release their own resources and call this base, so that Disposed
        /// becomes true; a repeated Dispose only sets the flag again.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            Disposed = true;
        }
    }
}
