/*
 * Abstract response base exposing the status code, headers, error text and a body stream. It uses
 * the same dispose pattern as the request: Dispose sets Disposed and suppresses finalization, and
 * ThrowIfDisposed lets subclasses reject use afterwards.
 */
using System;
using System.IO;
using System.Net;

namespace Rebar.Util.Net
{
    /// <summary>The base of the platform web responses: status, headers, body and error.</summary>
    internal abstract class RebarWebResponse : IDisposable
    {
        public abstract HttpStatusCode StatusCode { get; }
        public abstract WebHeaderCollection Headers { get; }
        public abstract string Error { get; }

        protected bool Disposed { get; private set; }

        public abstract Stream GetResponseStream();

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
        /// Overrides should call this base, so that Disposed becomes true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            Disposed = true;
        }
    }
}
