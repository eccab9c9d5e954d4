/*
 * A lazily created singleton that owns at most one TreenetConnection at a time. Socket tasks only
 * call Post, which enqueues an event. Pump runs each frame through the TreenetPump object made by
 * EnsurePump. It drains the queue on the main thread, skips events whose connection is not the
 * current one, and turns the rest into observer calls or reply dispatch. Connect, Send, DisConnect
 * and Pump replace or clear m_connection, and that is what makes older connections' events stale.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Cynelor.Treenet.Interface;
using UnityEngine;

namespace Cynelor.Treenet
{
    // The game-server client: one TCP connection, commands framed and written in order, replies and connection
    // changes queued by the socket thread and handed to the observers on the main thread (TreenetPump).
    public class TreenetService
    {
        internal enum EventKind { Connected, Failed, Lost, Message }

        private struct NetEvent
        {
            public TreenetConnection Connection;
            public EventKind Kind;
            public string Text;
        }

        private static TreenetService s_instance;
        public static TreenetService Instance
        {
            // Created on first use; the constructor reads the default server from
            // GameConfig.GameServer.
            get { return s_instance ?? (s_instance = new TreenetService()); }
        }

        private ClientConfig m_config;
        private List<IConnectionObserver> m_observers = new List<IConnectionObserver>();
        /// <summary>
        /// Socket tasks enqueue and the main thread dequeues in Pump or Shutdown, so it has to be a
        /// concurrent queue.
        /// </summary>
        private ConcurrentQueue<NetEvent> m_events = new ConcurrentQueue<NetEvent>();
        private TreenetConnection m_connection;
        private TreenetPump m_pump;

        private TreenetService()
        {
            // GameServer is split at ':' into the host and the port number.
            string[] hostPort = SpeedRunning.Config.GameConfig.GameServer.Split(':');
            m_config = new ClientConfig { Address = hostPort[0], Port = int.Parse(hostPort[1]), BufferSize = 8192 };
        }

        public string Address { get { return m_config.Address; } }
        public int Port { get { return m_config.Port; } }
        public int BufferSize { get { return m_config.BufferSize; } }

        /// <summary>
        /// Changes the settings used by the next Connect; a connection that is already open keeps
        /// its address.
        /// </summary>
        public void Setup(ClientConfig config)
        {
            m_config = config;
            EnsurePump();
        }

        public void Register(IConnectionObserver observer)
        {
            if (!m_observers.Contains(observer))
                m_observers.Add(observer);
        }

        public void Connect()
        {
            EnsurePump();
            // Replacing m_connection makes anything the old connection still posts stale, so Pump
            // ignores it.
            if (m_connection != null)
                m_connection.Close();
            m_connection = new TreenetConnection(this);
            m_connection.Open(m_config.Address, m_config.Port, m_config.BufferSize);
        }

        public void DisConnect()
        {
            if (m_connection == null)
                return;
            m_connection.Close();
            // Observers are told here directly, because a closed connection posts no Lost.
            Notify(m_connection, false);
            m_connection = null;
        }

        public void Send(INetCmd cmd)
        {
            EnsurePump();
            TreenetConnection connection = m_connection;
            // Write runs on the caller's thread. False means there is no connection or the line is
            // dead.
            if (connection == null || !connection.Write(cmd.GetBytes()))
            {
                // the line dropped while idle: say so now, the caller keeps the command to send again
                if (connection != null)
                    connection.Close();
                m_connection = null;
                // Observers hear of the failure at once, with a null connection when there was
                // none.
                Notify(connection, false);
                return;
            }
        }

        internal void Post(TreenetConnection connection, EventKind kind, string text)
        {
            m_events.Enqueue(new NetEvent { Connection = connection, Kind = kind, Text = text });
        }

        public void Pump()
        {
            NetEvent e;
            while (m_events.TryDequeue(out e))
            {
                // Skips events from a replaced or cleared connection, for example a late Connected
                // from an earlier attempt.
                if (e.Connection != m_connection)
                    continue;
                switch (e.Kind)
                {
                    case EventKind.Connected:
                        Notify(e.Connection, true);
                        break;
                    case EventKind.Failed:
                        // On failure the connection has already closed its own socket, so only the
                        // reference is dropped.
                        m_connection = null;
                        Notify(e.Connection, false);
                        break;
                    case EventKind.Lost:
                        // Close sets m_closed on the connection and releases its socket.
                        e.Connection.Close();
                        m_connection = null;
                        Notify(e.Connection, false);
                        break;
                    case EventKind.Message:
                        Receive(e.Text);
                        break;
                }
            }
        }

        private void Receive(string text)
        {
            JsonHelper envelope = new JsonHelper(text);
            // Checked before Process, so observers still get GetResponse for an answer whose
            // handler threw. A reply that is not an answer goes only to the dispatcher.
            bool isAnswer = JsonResultDispatcher.IsAnswer(envelope);
            try
            {
                JsonResultDispatcher.Process(envelope);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
            if (!isAnswer)
                return;
            // Iterates over a copy, so a callback that registers another observer does not break
            // the loop.
            foreach (IConnectionObserver observer in m_observers.ToArray())
                observer.GetResponse();
        }

        private void Notify(IConnection connection, bool isConnected)
        {
            foreach (IConnectionObserver observer in m_observers.ToArray())
                observer.GetConnectionEvent(connection, isConnected);
        }

        // The scene that held the pump is gone: drop the line, the pending events and the observers with it.
        public void Shutdown()
        {
            if (m_connection != null)
                m_connection.Close();
            m_connection = null;
            m_observers.Clear();
            NetEvent e;
            // Discards queued events, so a later Pump does not deliver them.
            while (m_events.TryDequeue(out e)) { }
        }

        private void EnsurePump()
        {
            if (m_pump != null)
                return;
            GameObject go = new GameObject("TreenetService");
            // The pump object survives scene loads; its OnDestroy calls Shutdown.
            UnityEngine.Object.DontDestroyOnLoad(go);
            m_pump = go.AddComponent<TreenetPump>();
        }
    }
}
