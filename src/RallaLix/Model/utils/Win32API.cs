/*
 * Finds a free TCP port by trying to listen on port, port + 1, and so on, for the given number of
 * tries; e.g. 8080 with 3 tries checks 8080 to 8082. Zero tries throws at once.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace RallaLix.Model.utils
{
    public class Win32API
    {
        public static int GetNextVacantPort(int port, uint attempts)
        {
            for (uint i = 0; i < attempts; i++, port++)
            {
                // A port above 65535 throws ArgumentOutOfRangeException here, before the try, so
                // it is not skipped.
                TcpListener listener = new TcpListener(IPAddress.Any, port);
                try
                {
                    listener.Start();
                    return port;
                }
                catch (SocketException)
                { }
                finally
                { listener.Stop(); }
            }
            throw new InvalidOperationException(string.Format("No vacant port found in {0} attempts.", attempts));
        }
    }
}
