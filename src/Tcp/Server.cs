/*
 * Listens for TCP connections and wraps each accepted socket in a ServerClient with an increasing
 * id, then sends image offers and deactivation to every client in its list. StartServer moves from
 * Disconnected through StartListening to Listening, or back to Disconnected if Accept throws.
 * StopServer disconnects each client and then the listening socket. Clients remove themselves
 * through DisconnectClient when their socket closes.
 */
using System.Collections.Generic;
using Deusty.Net;
using System;
using System.Linq;
using Slidecaster.WPF.Business;

namespace Slidecaster.WPF.Tcp
{
    public class Server : CommunicationManager
    {
        private List<ServerClient> m_clients = new List<ServerClient>();
        /// <summary>
        /// The next client id starts at 1 and only increases, so ids are not reused while this
        /// instance lives.
        /// </summary>
        private int m_id = 1;

        private bool m_isActive = false;
        public bool IsActive
        {
            get
            {
                return m_isActive;
            }
        }

        public void SetActive(bool active)
        {
            if (m_isActive == active)
                return;

            // Only a change from active to inactive sends CMD_DEACTIVATE to the clients;
            // activating sends nothing.
            if (!active && m_isActive)
                DeActivateAll();

            m_isActive = active;
        }

        public void StartServer()
        {
            if (!InState(State.Disconnected))
                return;

            m_state = State.StartListening;
            m_asyncSocket = new AsyncSocket();
            m_asyncSocket.DidAccept += new AsyncSocket.SocketDidAccept(m_asyncSocket_DidAccept);

            // Each start begins with an empty client list.
            m_clients = new List<ServerClient>();

            if (m_port < 0 || m_port > UInt16.MaxValue)
                m_port = 0;

            try
            {
                // If Accept throws, the state goes back to Disconnected, so StartServer can be
                // called again.
                m_asyncSocket.Accept(m_port);
            }
            catch (Exception)
            {
                m_state = State.Disconnected;
                return;
            }

            m_state = State.Listening;
        }

        public void StopServer()
        {
            if (!InState(State.Listening)) 
                return;

            foreach (var client in m_clients)
            {
                client.Disconnect();
            }
            
            this.Disconnect();
        }

        /// <summary>
        /// The server counts as connected whenever it is running, which lets the base Write methods
        /// pass their check while it is listening.
        /// </summary>
        public override bool IsConnected
        {
            get
            {
                return this.IsRunning;
            }
        }

        private void m_asyncSocket_DidAccept(AsyncSocket sender, AsyncSocket newSocket)
        {
            ServerClient client = new ServerClient(this, m_id);
            // PostInit sends the first handshake question before the client is added to the list.
            client.PostInit(newSocket);

            m_clients.Add(client);
            m_id++;
        }

        public bool HasValidClients()
        {
            foreach (ServerClient client in m_clients)
            {
                // This is true once at least one client has finished the handshake.
                if (client.m_clientState == State.Connected)
                    return true;
            }

            return false;
        }

        public int NumberClients()
        {
            if (m_clients == null) return 0;
            return m_clients.Count();
        }

        public void DisconnectClient(int id)
        {
            ServerClient client = null;

            // The loop stops at the first matching id. An unknown id removes nothing.
            for (int i = 0; client == null && i < NumberClients(); i++)
            {
                if (m_clients[i].m_id == id)
                    client = m_clients[i];
            }

            if (client != null) m_clients.Remove(client);
        }

        public void SendImage(FileInformation info)
        {
            for (int i = 0; i < m_clients.Count; i++)
            {
                // Each client skips a file whose name is already pending, so repeated offers do
                // not resend a name.
                m_clients[i].WriteImage(info);
            }
        }

        public void DeActivateAll()
        {
            for (int i = 0; i < m_clients.Count; i++)
            {
                m_clients[i].DeActivate();
            }
        }
    }
}
