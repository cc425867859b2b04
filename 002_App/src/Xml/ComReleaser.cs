using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace Xml
{
    /// <summary>
    /// Lets go of a proxy to another process: a WCF channel is closed (aborted when faulted or
    /// when closing fails), a COM object is released, anything else disposable is disposed.
    /// Errors while letting go are swallowed, since the other side may already be gone.
    /// </summary>
    internal static class ComReleaser
    {
        public static void Release(object proxy)
        {
            if (proxy == null)
            {
                return;
            }
            ICommunicationObject channel = proxy as ICommunicationObject;
            if (channel != null)
            {
                try
                {
                    if (channel.State == CommunicationState.Faulted)
                    {
                        channel.Abort();
                    }
                    else if (channel.State != CommunicationState.Closed)
                    {
                        channel.Close();
                    }
                }
                catch (CommunicationException)
                {
                    channel.Abort();
                }
                catch (TimeoutException)
                {
                    channel.Abort();
                }
                return;
            }
            if (Marshal.IsComObject(proxy))
            {
                Marshal.ReleaseComObject(proxy);
                return;
            }
            IDisposable disposable = proxy as IDisposable;
            if (disposable != null)
            {
                try
                {
                    disposable.Dispose();
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }
    }
}
