/*
 * Base class for both ends of a TCP protocol built on AsyncSocket. A message is a marshaled header
 * holding a command type and a body length, followed by a body of that many bytes. Reads are
 * chained: a header read of COMMAND_SIZE bytes is tagged COMMAND_HEADER, ReadCommand decodes it
 * into m_command and asks for the body tagged with its command type, and the subclass's read
 * handler re-arms the header read after handling the body. The Write methods send a header plus
 * body for strings, dates and ints, and do nothing unless IsConnected holds.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Timers;
using System.Windows.Forms;
using Deusty.Net;
using System.Windows;
using System.Runtime.InteropServices;
using Slidecaster.WPF.Business;
using System.Runtime.Remoting.Messaging;

namespace Slidecaster.WPF.Tcp
{
    public abstract class CommunicationManager
    {
        //Messages
        protected const string CONNECTION_QUESTION_1 = "Would you like to play a game?";
        /// <summary>
        /// The handshake strings are compared exactly after UTF-8 decoding, so any change must also
        /// be made on the peer.
        /// </summary>
        protected const string CONNECTION_ANSWER_1 = "Yes, What Games are cool that you have?";
        protected const string CONNECTION_QUESTION_2 = "Global Thermal Neuclar War?";
        protected const string CONNECTION_ANSWER_2 = "!2#%44&53$^*!!Selected!!&&*)1$@4#0^&$3(*%45";
        protected const string CONNECTION_ANSWER_2_RECONNECT = "&*$@4#^&!!Recconnect!!$3(*%4!2#%453^*";
        protected const string CONNECTION_CONNECT = ")(WEFJP)nGDFJjklfa-029345902()*#$@)+(*$)@";

        //Protocol Commands
        protected const int COMMAND_SIZE = 8;
        /// <summary>
        /// Tag values: 100 marks header reads and writes, and 101 marks body writes. Body reads are
        /// tagged with the command type, and every CMD value is below 100, so a read handler can
        /// tell a header from a body by its tag.
        /// </summary>
        protected const int COMMAND_HEADER = 100;
        protected const int COMMAND_BODY = 101;
        protected const uint COMMAND_STRING_SIZE = 102;

        //Protocol Definitions
        protected const int CMD_CONNECT_1 = 3;
        /// <summary>
        /// These command numbers go on the wire and must match the peer.
        /// </summary>
        protected const int CMD_CONNECT_2 = 4;
        protected const int CMD_CONNECT_INACTIVE = 8;
        protected const int CMD_CONNECT_CONNECT = 9;
        protected const int CMD_COMMAND = 10;
        protected const int CMD_STRING = 11;
        protected const int CMD_INT = 12;
        protected const int CMD_DOUBLE = 13;
        protected const int CMD_TEST_IMAGE_NAME = 20;
        protected const int CMD_IMAGE_NAME = 30;
        protected const int CMD_IMAGE_SIZE = 31;
        protected const int CMD_IMAGE_DATE = 32;
        protected const int CMD_IMAGE_EXISTS = 33;
        protected const int CMD_IMAGE_NOT_EXIST = 34;
        protected const int CMD_IMAGE = 35;
        protected const int CMD_DEACTIVATE = 40;
        protected const int CMD_PHOTOS_TO_SHOW = 90;
        protected const int CMD_IMAGE_HIDE = 91;

        //Protocol Setup Flags
        protected const bool ENABLE_BACKGROUNDING = true;
        /// <summary>
        /// This value is passed as the timeout to every read and write in this class and its
        /// subclasses.
        /// </summary>
        protected const int READ_TIMEOUT = -1;
        protected const double IMAGE_TRANSFER_TIMEOUT = -1;
        protected const double READ_TIMEOUT_EXTENSION = 10;

        /// <summary>
        /// This is the default port that Server listens on.
        /// </summary>
        protected ushort m_port = 29100;
        protected AsyncSocket m_asyncSocket;
        protected State m_state = State.Disconnected;
        protected ReadState m_readState = ReadState.Normal;
        /// <summary>
        /// Holds the most recently decoded header. The body read and the subclasses' command
        /// handlers both read its type.
        /// </summary>
        protected HeaderPacket m_command = new HeaderPacket();

        public bool IsRunning
        {
            get
            {
                return m_state != State.Disconnected;
            }
        }

        public virtual bool IsConnected
        {
            get
            {
                return m_state == State.Connected;
            }
        }

        public bool IsListening
        {
            get
            {
                return m_state == State.Listening;
            }
        }

        /// <summary>
        /// Reconnecting states count as connecting too, so this property covers every handshake
        /// stage.
        /// </summary>
        public virtual bool IsConnecting
        {
            get
            {
                return (m_state == State.Connecting ||
                        m_state == State.Connecting1 ||
                        m_state == State.Connecting2 ||
                        m_state == State.Reconnecting ||
                        m_state == State.Reconnecting1 ||
                        m_state == State.Reconnecting2);
            }
        }

        public bool InState(State state)
        {
            // Every branch other than an exact match returns false, so this amounts to an equality
            // test.
            if (state == m_state)
                return true;
            else
            {
                switch (m_state)
                {
                    case State.Disconnected:
                    case State.Connecting:
                    case State.Connecting1:
                    case State.Connecting2:
                    case State.Connected:
                    case State.StartListening:
                    case State.Listening:
                        return false;
                }
            }
            return false;
        }

        protected CommunicationManager()
        { }

        /// <summary>
        /// A no-op when already Disconnected. Otherwise it closes the socket if there is one and
        /// marks the state Disconnected.
        /// </summary>
        public void Disconnect()
        {
            if (InState(State.Disconnected))
                return;

            if (m_asyncSocket != null)
                m_asyncSocket.Close();

            m_state = State.Disconnected;
        }

        public void SetListenForCommandHeader()
        {
            if (m_readState == ReadState.Normal)
            {
                m_asyncSocket.Read(COMMAND_SIZE, READ_TIMEOUT, COMMAND_HEADER);
            }
        }

        public void SetListenForCommandBody()
        {
            if (m_readState == ReadState.Normal)
            {
                // The body length and tag come from the header that was just decoded. For example,
                // type 33 with size 12 reads 12 bytes tagged 33.
                int size = m_command.size;
                int commandBody = m_command.type;
                m_asyncSocket.Read(size, READ_TIMEOUT, commandBody);
            }
        }

        #region Send Commands
        public AsyncSocket GetSocket(AsyncSocket socket)
        {
            // A null socket falls back to this instance's own socket.
            if (socket != null) return socket;
            return m_asyncSocket;
        }

        public void WriteCommand(AsyncSocket socket, int cmd, int size)
        {
            if (!IsConnected) return;

            AsyncSocket sock = GetSocket(socket);

            HeaderPacket cmdPacket = new HeaderPacket();
            cmdPacket.type = cmd;
            cmdPacket.size = size;

            // The header bytes are produced by marshaling HeaderPacket into unmanaged memory and
            // copying them out. Their layout and byte order therefore follow the struct's
            // marshaled layout on this machine.
            int iSize = Marshal.SizeOf(cmdPacket);
            byte[] byteArr = new byte[iSize];

            IntPtr iPtr = Marshal.AllocHGlobal(iSize);
            Marshal.StructureToPtr(cmdPacket, iPtr, true);

            Marshal.Copy(iPtr, byteArr, 0, iSize);

            Marshal.FreeHGlobal(iPtr);

            sock.Write(byteArr, READ_TIMEOUT, COMMAND_HEADER);
        }

        public void WriteString(AsyncSocket socket, int cmd, string val)
        {
            if (!IsConnected) return;

            AsyncSocket sock = GetSocket(socket);

            // Converting the UTF-16 bytes gives the string's UTF-8 bytes. The header carries the
            // byte count, not the character count: "Café" has 4 characters but sends a size of 5.
            byte[] rawData = Encoding.Convert(Encoding.Unicode, Encoding.UTF8, Encoding.Unicode.GetBytes(val));

            if (rawData != null)
            {
                WriteCommand(sock, cmd, rawData.Length);
                sock.Write(rawData, READ_TIMEOUT, COMMAND_BODY);
            }
        }

        public void WriteDate(AsyncSocket socket, int cmd, DateTime val)
        {
            // InvariantCulture keeps the digits and separators fixed whatever the machine's
            // locale.
            WriteString(socket, cmd, val.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
        }

        public void WriteInt(AsyncSocket socket, int cmd, int val)
        {
            if (!IsConnected) return;

            AsyncSocket sock = GetSocket(socket);

            WriteCommand(sock, cmd, 4);

            // BitConverter uses the machine's byte order, which is little-endian on x86 and x64.
            // Its 4 bytes match the size announced in the header.
            byte[] raw = BitConverter.GetBytes(val);
            sock.Write(raw, READ_TIMEOUT, COMMAND_BODY);
        }
        #endregion

        #region Read Data
        public void ReadCommand(byte[] data)
        {
            // Decoding mirrors WriteCommand: the first SizeOf bytes of data are copied into
            // unmanaged memory and marshaled back into a HeaderPacket. data must be at least that
            // long.
            HeaderPacket cmdPacket = new HeaderPacket();

            int size = Marshal.SizeOf(cmdPacket);

            IntPtr iPtr = Marshal.AllocHGlobal(size); // reserve unmanaged memory
            Marshal.Copy(data, 0, iPtr, size); // Marshal from Managed to Unmanaged

            m_command = (HeaderPacket)Marshal.PtrToStructure(iPtr, cmdPacket.GetType());
            Marshal.FreeHGlobal(iPtr);

            // The body read is armed here, so read handlers must not also arm a header read after
            // handling a header.
            SetListenForCommandBody();
        }

        public string ReadString(byte[] data)
        {
            return Encoding.UTF8.GetString(data);
        }

        public int ReadInt(byte[] data)
        {
            // Only the first 4 bytes are read, in the machine's byte order.
            return BitConverter.ToInt32(data, 0);
        }
        #endregion
    }
}
