/*
 * Declares the TCP types: a packet header holding a type and a size, the steps a connection goes
 * through, and whether reading is normal or file data.
 */
namespace Slidecaster.WPF.Tcp
{

    public struct HeaderPacket
    {
        public int type;
        public int size;
    }

    public enum State
    {
        Disconnected,
        Connecting,
        Connecting1,
        Connecting2,
        Connected,
        Reconnecting,
        Reconnecting1,
        Reconnecting2,
        StopReconnectingAndReScan,
        StartListening,
        Listening
    }

    public enum ReadState
    {
        Normal,
        File
    }
}
