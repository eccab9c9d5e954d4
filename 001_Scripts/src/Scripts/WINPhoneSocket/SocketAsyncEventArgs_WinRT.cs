/*
 * Wraps a System.Net.Sockets.SocketAsyncEventArgs so callers work through SocketPackage and plain
 * int or enum values instead of the framework socket types. Each instance creates and owns one
 * inner args object in its constructor, and every property reads or writes through it. The inner
 * Completed event is raised again with this wrapper as both sender and arguments. Connect, send
 * and receive pass the wrapped Socket and the same inner args to the framework. The extension
 * class lets those calls be written with the SocketPackage first, as with a framework Socket.
 */
using System;
using System.Net.Sockets;
using System.Net;

namespace WINPhoneSocket
{
    public class SocketAsyncEventArgs_WinRT : EventArgs, IDisposable
    {
        public SocketPackage AcceptSocket 
        { 
            // Each read wraps the inner Socket in a new SocketPackage through its implicit
            // conversion, so two reads give distinct wrapper objects around the same Socket.
            get
            {
                return (SocketPackage)args.AcceptSocket;
            }
            set
            {
                args.AcceptSocket = (Socket)value;
            }
        }
        public event EventHandler<SocketAsyncEventArgs_WinRT> Completed;
        public SocketAsyncOperation LastOperation 
        {
            get
            {
                // The cast maps by number, so each SocketAsyncOperation value must stay equal to
                // the framework's; for example, Receive is 4 in both.
                return (SocketAsyncOperation)args.LastOperation;
            }
            private set { }
        }
        public int SocketError
        {
            get
            {
                // 0 is SocketError.Success; other values are the framework's error codes as ints.
                return (int)args.SocketError;
            }
            set
            {
                args.SocketError = (System.Net.Sockets.SocketError)value;
            }
        }
        public object UserToken
        {
            get
            {
                return args.UserToken;
            }
            set
            {
                args.UserToken = value;
            }
        }
        public byte[] Buffer
        {
            get
            {
                return args.Buffer;
            }
            private set { }
        }
        public int Count
        {
            get
            {
                return args.Count;
            }
            private set { }
        }
        public int Offset
        {
            get
            {
                return args.Offset;
            }
            private set { }
        }
        public int BytesTransferred 
        {
            get
            {
                return args.BytesTransferred;
            }
            private set { }
        }
        public System.Net.EndPoint RemoteEndPoint
        {
            get
            {
                return args.RemoteEndPoint;
            }
            set
            {
                args.RemoteEndPoint = value;
            }
        }

        public string Address = "";
        public int Port = 80;
        public SocketAsyncEventArgs args = null;


        public SocketAsyncEventArgs_WinRT()
		{
            args = new SocketAsyncEventArgs();
            args.Completed += argsCompleted;
		}

        
        /// <summary>
        /// Forwards the inner completion so subscribers receive this wrapper rather than the
        /// framework args.
        /// </summary>
        void argsCompleted(object sender, SocketAsyncEventArgs e)
        {
            Completed(this, this);
        }

        public void Dispose()
        {
            args.Dispose();
        }

        public void CreateSocket()
        {
        }

        /// <summary>
        /// The new Socket is stored through AcceptSocket, which converts it to a SocketPackage
        /// implicitly.
        /// </summary>
        public void CreateSocket(AddressFamily family, SocketType type, ProtocolType proto)
        {
            AcceptSocket = new Socket(family, type, proto);
        }

        public void SetBuffer(int offset, int count)
        {
            args.SetBuffer(offset, count);
        }

        public void SetBuffer(byte[] buffer, int offset, int count)
        {
            args.SetBuffer(buffer, offset, count);
        }

        /// <summary>
        /// True means the operation is pending and Completed fires later; false means it finished
        /// synchronously and Completed is not raised, so the caller must read the result at once.
        /// SendAsync and ReceiveAsync return the same way.
        /// </summary>
        public bool ConnectAsync(SocketPackage socket)
        {
            return socket.Socket.ConnectAsync(args);
        }

        public bool SendAsync(SocketPackage socket)
        {
            return socket.Socket.SendAsync(args);
        }

        public static byte[] SubArray(byte[] data, int index, int length)
        {
            // Copies length bytes starting at index; for example, 10 bytes of data with index 2
            // and length 3 gives data[2], data[3] and data[4]. Array.Copy throws if the range runs
            // past the end of data.
            byte[] result = new byte[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }

        public bool ReceiveAsync(SocketPackage socket)
        {
            return socket.Socket.ReceiveAsync(args);
        }
    }

    /// <summary>
    /// Extension forms, so code can call socket.SendAsync(e) on a SocketPackage just as on a
    /// framework Socket.
    /// </summary>
    public static class WinRT_SocketExtenstion
    {
        public static bool ConnectAsync(this SocketPackage socket, SocketAsyncEventArgs_WinRT e)
        {
            return e.ConnectAsync(socket);
        }

        public static bool SendAsync(this SocketPackage socket, SocketAsyncEventArgs_WinRT e)
        {
            return e.SendAsync(socket);
        }

        public static bool ReceiveAsync(this SocketPackage socket, SocketAsyncEventArgs_WinRT e)
        {
            return e.ReceiveAsync(socket);
        }

        public static void Dispose(this SocketPackage socket)
        {
        }

        /// <summary>
        /// Goes through the ConnectAsync extension, so the return value carries the same pending or
        /// synchronous meaning.
        /// </summary>
        public static bool Connect(this SocketAsyncEventArgs_WinRT args, SocketPackage socket)
        {
            return socket.ConnectAsync(args);
        }
    }
}
