/*
 * Starts the server, connects on loopback port 29100 as a remote would, and checks the greeting:
 * an 8-byte header of the value 3 and a payload length, then that many UTF-8 bytes.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Slidecaster.WPF.Tcp;
using Xunit;

namespace Slidecaster.Tests
{
    public class ServerTests
    {
        /// <summary>
        /// Loops because Stream.Read may return fewer bytes than asked; a zero count means the peer
        /// closed early and fails the test.
        /// </summary>
        private static byte[] ReadExactly(Stream stream, int length)
        {
            byte[] data = new byte[length];
            for (int read = 0; read < length; )
            {
                int count = stream.Read(data, read, length - read);
                Assert.NotEqual(0, count);
                read += count;
            }
            return data;
        }

        [Fact]
        public void RemoteIsGreetedWithTheFirstQuestion()
        {
            Server server = new Server();
            server.StartServer();
            try
            {
                Assert.True(server.IsListening);
                using (TcpClient client = new TcpClient("127.0.0.1", 29100))
                {
                    NetworkStream stream = client.GetStream();
                    // Bounds each read to ten seconds so a silent server fails the test rather
                    // than hanging it.
                    stream.ReadTimeout = 10000;
                    byte[] header = ReadExactly(stream, 8);
                    Assert.Equal(3, BitConverter.ToInt32(header, 0));
                    string question = Encoding.UTF8.GetString(ReadExactly(stream, BitConverter.ToInt32(header, 4)));
                    Assert.Equal("Would you like to play a game?", question);
                }
            }
            finally
            {
                server.Disconnect();
            }
        }
    }
}
