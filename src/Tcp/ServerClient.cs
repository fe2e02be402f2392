/*
 * Handles one accepted connection: it runs a two-round handshake and then serves image transfers.
 * PostInit attaches the read and close handlers, sends the first question and arms a header read.
 * m_clientState then steps from Connecting to Connecting1 to Connected as the expected answers
 * arrive, and a wrong message or command ends the connection. Once connected, images offered by
 * Server are queued in m_imagesToBeSent and announced by name. The peer's CMD_IMAGE_EXISTS or
 * CMD_IMAGE_NOT_EXIST reply either marks the name as sent or starts the full transfer.
 */
using Deusty.Net;
using Slidecaster.WPF.Business;
using System.Collections.Generic;

namespace Slidecaster.WPF.Tcp
{
    public class ServerClient : CommunicationManager
    {
        private Server m_server;
        /// <summary>
        /// Server.DisconnectClient looks clients up by this id.
        /// </summary>
        public int m_id = -1;
        /// <summary>
        /// Tracks handshake progress separately from the base m_state, which PostInit sets to
        /// Connected.
        /// </summary>
        public State m_clientState = State.Connecting;
        /// <summary>
        /// Files announced to the peer that are waiting for its exists or not-exists reply, matched
        /// by FileName.
        /// </summary>
        private List<FileInformation> m_imagesToBeSent = new List<FileInformation>();

        public ServerClient(Server server, int id)
        {
            m_id = id;
            m_server = server;
        }

        public void PostInit(AsyncSocket socket)
        {
            m_asyncSocket = socket;
            m_asyncSocket.DidClose += new AsyncSocket.SocketDidClose(m_asyncSocket_DidClose);
            m_asyncSocket.DidRead += new AsyncSocket.SocketDidRead(m_asyncSocket_DidRead);

            // Setting m_state to Connected lets the base Write methods send during the handshake;
            // IsConnected checks m_state, not m_clientState.
            this.m_state = State.Connected;
            this.m_clientState = State.Connecting;

            this.WriteString(m_asyncSocket, CMD_CONNECT_1, CONNECTION_QUESTION_1);

            m_asyncSocket.Read(COMMAND_SIZE, READ_TIMEOUT, COMMAND_HEADER);
        }

        /// <summary>
        /// Reached from the socket's close event. It removes this client from the server's list.
        /// </summary>
        private void disconnect()
        {
            m_clientState = State.Disconnected;
            m_asyncSocket.Close();
            m_server.DisconnectClient(m_id);
        }

        void m_asyncSocket_DidRead(AsyncSocket sender, byte[] data, long tag)
        {
            // A header tag means decode the header, which also arms the body read. Any other tag
            // is a body for m_command.
            if (tag == COMMAND_HEADER)
            {
                this.ReadCommand(data);
                return;
            }

            if (this.IsConnecting)
            {
                this.HandleConnecting(data);
            }
            else
            {
                this.HandleConnected(data);
            }

            // After a body has been handled, the next header read is armed, which keeps one read
            // outstanding at a time.
            this.SetListenForCommandHeader();
        }

        public override bool IsConnecting
        {
            get
            {
                return this.m_clientState == State.Connecting ||
                        this.m_clientState == State.Connecting1 ||
                        this.m_clientState == State.Connecting2;
            }
        }

        void m_asyncSocket_DidClose(AsyncSocket sender)
        {
            disconnect();
        }

        public void HandleConnecting(byte[] data)
        {
            switch (m_command.type)
            {
                case CMD_CONNECT_1:
                    {
                        // CMD_CONNECT_1 is only accepted in the first stage. Out-of-order messages
                        // end the connection.
                        if (m_clientState != State.Connecting)
                        {
                            // This is the base Disconnect, which closes the socket and sets
                            // m_state.
                            Disconnect();
                            return;
                        }

                        string msg = ReadString(data);
                        if (msg == CONNECTION_ANSWER_1)
                        {
                            WriteString(m_asyncSocket, CMD_CONNECT_2, CONNECTION_QUESTION_2);
                            m_clientState = State.Connecting1;
                        }
                        else
                        {
                            Disconnect();
                        }
                    }
                    break;
                case CMD_CONNECT_2:
                    {
                        if (m_clientState != State.Connecting1)
                        {
                            Disconnect();
                            return;
                        }

                        string msg = ReadString(data);
                        // Either answer completes the handshake. The reconnect answer also keeps
                        // the existing sent-photo record.
                        if (msg == CONNECTION_ANSWER_2 || msg == CONNECTION_ANSWER_2_RECONNECT)
                        {
                            WriteString(m_asyncSocket, CMD_CONNECT_CONNECT, CONNECTION_CONNECT);
                            m_clientState = State.Connected;

                            SendPreferences();

                            if (msg == CONNECTION_ANSWER_2_RECONNECT)
                            {
                                this.SendReConnectInformation();
                            }
                            else
                            {
                                // A fresh connection clears the sent-photo list, so the peer is
                                // offered every photo again.
                                PathExtractor.Instance().ResetPhotoSentList();
                            }
                        }
                        else
                        {
                            Disconnect();
                        }
                    }
                    break;
                default:
                    Disconnect();
                    break;
            }
        }

        public void HandleConnected(byte[] data)
        {
            switch (m_command.type)
            {
                // String and int messages are read and then discarded.
                case CMD_STRING:
                    ReadString(data);
                    break;
                case CMD_INT:
                    ReadInt(data);
                    break;
                case CMD_PHOTOS_TO_SHOW:
                    int photosToShow = this.ReadInt(data);
                    // The peer sets the shared photo count that SendPreferences reports.
                    PathExtractor.Instance().NumberPhotosToShow = photosToShow;
                    break;
                case CMD_IMAGE_EXISTS:
                    string imgExists = this.ReadString(data);
                    ImageHasBeenSent(imgExists);
                    break;
                case CMD_IMAGE_NOT_EXIST:
                    string imgNotExists = this.ReadString(data);
                    SendImage(imgNotExists);
                    break;
                case CMD_IMAGE_HIDE:
                    string hideFileString = this.ReadString(data);
                    PathExtractor.Instance().HideFile(hideFileString);
                    break;
                default:
                    // An unknown command ends the connection.
                    Disconnect();
                    break;
            }
        }

        public void SendPreferences()
        {
            // Sent right after the handshake, so the peer starts with the server's current photo
            // count.
            WriteInt(m_asyncSocket, CMD_PHOTOS_TO_SHOW, PathExtractor.Instance().NumberPhotosToShow);
        }

        public void SendReConnectInformation()
        {
        }

        public void WriteImage(FileInformation info)
        {
            if (!IsConnected) return;

            bool exists = false;

            foreach (FileInformation fileInfo in m_imagesToBeSent)
            {
                if (fileInfo.FileName == info.FileName)
                {
                    exists = true;
                    break;
                }
            }

            // dont send it, already in the list
            if (exists)
                return;

            // The entry stays in the list until an exists reply arrives, so the same name is not
            // announced again before then.
            m_imagesToBeSent.Add(info);

            WriteString(m_asyncSocket, CMD_TEST_IMAGE_NAME, info.FileName);
        }

        public void SendImage(string fileName)
        {
            if (!IsConnected) return;

            foreach (FileInformation info in m_imagesToBeSent)
            {
                string file = info.FileName;
                if (file == fileName)
                {
                    byte[] rawData = info.GetScaledData();

                    // Sending order: a date string, a name string, then a CMD_IMAGE header with
                    // the byte length, followed by the scaled bytes as the body.
                    this.WriteDate(m_asyncSocket, CMD_IMAGE_DATE, info.CreatedDate);
                    this.WriteString(m_asyncSocket, CMD_IMAGE_NAME, info.FileName);
                    this.WriteCommand(m_asyncSocket, CMD_IMAGE, rawData.Length);
                    m_asyncSocket.Write(rawData, READ_TIMEOUT, COMMAND_BODY);

                    // Only the first entry with this name is sent.
                    break;
                }
            }
        }

        public void ImageHasBeenSent(string fileName)
        {
            int index = -1;
            int i = 0;

            foreach (var info in m_imagesToBeSent)
            {
                if (info.FileName == fileName)
                {
                    index = i;
                    break;
                }

                i++;
            }

            // The name is marked as sent even when it is not in the pending list.
            PathExtractor.Instance().SetFilenameSent(fileName);

            if (index >= 0)
                m_imagesToBeSent.RemoveAt(index);
        }

        public void DeActivate()
        {
            // The int body is always 0; the command itself carries the meaning.
            WriteInt(m_asyncSocket, CMD_DEACTIVATE, 0);
        }
    }
}
