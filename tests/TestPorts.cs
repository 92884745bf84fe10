/*
 * Finds a free TCP port on the loopback address by letting the operating system pick one for a
 * short-lived listener, which is then released.
 */
using System.Net;
using System.Net.Sockets;

namespace Tests;

internal static class TestPorts
{
    /// <summary>
    /// A free TCP port on 127.0.0.1.
    /// </summary>
    public static int Next()
    {
        // Port 0 lets the operating system choose an unused port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // The listener is stopped before returning so that the caller can bind the port itself.
        listener.Stop();
        return port;
    }
}
