// Stand-in for the game server: listens on 127.0.0.1, reads frames (4-byte big-endian length + UTF-8 JSON
// {"cmd": c, "pl": payload}) and answers each with {"cmd": c, "pl": reply}, a push {"push": c, "pl": ...}
// or a system notice {"st": code, ...}. Players are kept in memory for the life of the object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GameServerStandIn
{
    public partial class GameServer
    {
        private TcpListener m_listener;
        private readonly List<TcpClient> m_clients = new List<TcpClient>();
        private readonly object m_lock = new object();

        public int Port { get; private set; }

        public void Start(int port)
        {
            m_listener = new TcpListener(IPAddress.Loopback, port);
            m_listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            m_listener.Start();
            Port = ((IPEndPoint)m_listener.LocalEndpoint).Port;
            TcpListener listener = m_listener;
            new Thread(() => Accept(listener)) { IsBackground = true }.Start();
        }

        // Stops listening and drops every client; the players stay for the next Start.
        public void Stop()
        {
            m_listener.Stop();
            lock (m_clients)
            {
                foreach (TcpClient c in m_clients)
                    c.Close();
                m_clients.Clear();
            }
        }

        private void Accept(TcpListener listener)
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    lock (m_clients)
                        m_clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                byte[] head = new byte[4];
                while (ReadFully(stream, head))
                {
                    byte[] body = new byte[(head[0] << 24) | (head[1] << 16) | (head[2] << 8) | head[3]];
                    if (!ReadFully(stream, body))
                        break;
                    List<Dictionary<string, object>> frames;
                    lock (m_lock)
                        frames = Handle(Encoding.UTF8.GetString(body));
                    foreach (Dictionary<string, object> frame in frames)
                        Write(stream, MiniJSON.Json.Serialize(frame));
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            client.Close();
            lock (m_clients)
                m_clients.Remove(client);
        }

        private static bool ReadFully(Stream stream, byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                if (n <= 0)
                    return false;
                read += n;
            }
            return true;
        }

        private static void Write(Stream stream, string json)
        {
            byte[] body = Encoding.UTF8.GetBytes(json);
            byte[] frame = new byte[body.Length + 4];
            frame[0] = (byte)(body.Length >> 24);
            frame[1] = (byte)(body.Length >> 16);
            frame[2] = (byte)(body.Length >> 8);
            frame[3] = (byte)body.Length;
            Buffer.BlockCopy(body, 0, frame, 4, body.Length);
            stream.Write(frame, 0, frame.Length);
        }
    }
}
