/*
 * Opens a TCP connection on a worker task, then reads length-prefixed frames there until the
 * stream ends or fails. That task never calls observers: it posts Connected, Failed, Message or
 * Lost to the service's queue. Write frames a body and sends it on the caller's thread, but only
 * while m_alive is set. Close sets m_closed, so a connect that finishes afterwards drops its
 * socket, and a read loop that ends afterwards posts no Lost.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using Cynelor.Treenet.Interface;

namespace Cynelor.Treenet
{
    // One TCP connection; frames are a 4-byte big-endian length and the body. Its socket thread only posts to the service.
    public class TreenetConnection : IConnection
    {
        private TreenetService m_service;
        private TcpClient m_client;
        private NetworkStream m_stream;
        /// <summary>
        /// Set only after a successful connect; cleared when the read loop ends, when a write
        /// throws, or by Close. Write refuses while it is false.
        /// </summary>
        private volatile bool m_alive;
        /// <summary>
        /// Set only by Close. Volatile because the socket task reads it.
        /// </summary>
        private volatile bool m_closed;

        public TreenetConnection(TreenetService service)
        {
            m_service = service;
        }

        public void Open(string address, int port, int bufferSize)
        {
            // Connect blocks, so the connect and the read loop run off the main thread and Open
            // returns at once.
            Task.Run(() =>
            {
                try
                {
                    m_client = new TcpClient();
                    m_client.ReceiveBufferSize = bufferSize;
                    m_client.NoDelay = true;
                    m_client.Connect(address, port);
                    m_stream = m_client.GetStream();
                    // Close may have run while Connect was blocking; then the new socket is closed
                    // and nothing is posted.
                    if (m_closed)
                    {
                        m_client.Close();
                        return;
                    }
                    m_alive = true;
                    m_service.Post(this, TreenetService.EventKind.Connected, null);
                }
                catch (Exception)
                {
                    if (m_client != null)
                        m_client.Close();
                    m_service.Post(this, TreenetService.EventKind.Failed, null);
                    return;
                }
                ReadLoop();
            });
        }

        private void ReadLoop()
        {
            try
            {
                byte[] head = new byte[4];
                while (ReadFully(head))
                {
                    // The length is big-endian: header bytes 00 00 01 02 give 258.
                    int length = (head[0] << 24) | (head[1] << 16) | (head[2] << 8) | head[3];
                    byte[] body = new byte[length];
                    // If the stream ends partway through a body, that frame is dropped and the
                    // loop ends.
                    if (!ReadFully(body))
                        break;
                    m_service.Post(this, TreenetService.EventKind.Message, System.Text.Encoding.UTF8.GetString(body));
                }
            }
            catch (Exception)
            {
            }
            // Reached when the peer ends the stream or a read throws. Lost is posted only when
            // this side has not closed.
            m_alive = false;
            if (!m_closed)
                m_service.Post(this, TreenetService.EventKind.Lost, null);
        }

        private bool ReadFully(byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = m_stream.Read(buffer, read, buffer.Length - read);
                // Read returns 0 once the peer has closed. Partial reads are repeated until the
                // buffer is full.
                if (n <= 0)
                    return false;
                read += n;
            }
            return true;
        }

        public bool Write(byte[] body)
        {
            if (!m_alive)
                return false;
            byte[] frame = new byte[body.Length + 4];
            // Uses the same header as ReadLoop: a 300-byte body gets 00 00 01 2C before it.
            frame[0] = (byte)(body.Length >> 24);
            frame[1] = (byte)(body.Length >> 16);
            frame[2] = (byte)(body.Length >> 8);
            frame[3] = (byte)body.Length;
            Buffer.BlockCopy(body, 0, frame, 4, body.Length);
            try
            {
                m_stream.Write(frame, 0, frame.Length);
                return true;
            }
            catch (Exception)
            {
                // After a failed write, every later Write returns false without touching the
                // stream.
                m_alive = false;
                return false;
            }
        }

        public void Close()
        {
            // Set before the socket closes, so a read loop ended by this close sees it and posts
            // no Lost.
            m_closed = true;
            m_alive = false;
            if (m_client != null)
                m_client.Close();
        }
    }
}
