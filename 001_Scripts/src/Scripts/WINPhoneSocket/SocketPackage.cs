/*
 * Holds a framework Socket and converts to and from it implicitly, so a SocketPackage can be
 * passed where a Socket is expected, and the reverse.
 */
using System.Net.Sockets;

namespace WINPhoneSocket
{
    public class SocketPackage
    {
        public Socket Socket;

        public static implicit operator Socket(SocketPackage p)
        {
            return p.Socket;
        }

        public static implicit operator SocketPackage(Socket s)
        {
            SocketPackage p = new SocketPackage();
            p.Socket = s;
            return p;
        }

        public void Dispose()
        {
            // If no Socket is set, Dispose does nothing.
            if (Socket != null)
            {
                Socket.Close();
            }
        }
    }
}
