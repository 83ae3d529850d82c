/*
 * Hub messages for incoming data, split into master and slave by empty subclasses so subscribers
 * can select a source by type. One base carries a raw buffer, the other a header and data buffer
 * for a complete block. Arrays are stored as passed.
 */
namespace MiraNeoDiagnostics
{
    public class EventNewDataFromNetworkMaster : EventNewDataFromNetwork
    {
        public EventNewDataFromNetworkMaster(byte[] buffer) : base(buffer) {}
    }

    public class EventNewDataFromNetworkSlave : EventNewDataFromNetwork
    {
        public EventNewDataFromNetworkSlave(byte[] buffer) : base(buffer) {}
    }

    public class EventNewDataFromNetwork
    {
        /// <summary>
        /// May be null; DataPacketsWatcher logs such a message as EMPTY.
        /// </summary>
        public byte[] Buffer { get; }

        public EventNewDataFromNetwork(byte[] buffer)
        {
            Buffer = buffer;
        }
    }

    public class EventNewDataBlockFromDeviceCameMaster : EventNewDataBlockFromDeviceCame
    {
        public EventNewDataBlockFromDeviceCameMaster(byte[] header, byte[] buffer) : base(header, buffer) {}
    }

    public class EventNewDataBlockFromDeviceCameSlave : EventNewDataBlockFromDeviceCame
    {
        public EventNewDataBlockFromDeviceCameSlave(byte[] header, byte[] buffer) : base(header, buffer) {}
    }

    public class EventNewDataBlockFromDeviceCame
    {
        public EventNewDataBlockFromDeviceCame(byte[] header, byte[] buffer)
        {
            Header = header;
            Buffer = buffer;
        }

        /// <summary>
        /// A block handler logs nothing unless both this and Buffer are non-null.
        /// </summary>
        public byte[] Header { get; }

        public byte[] Buffer { get; }
    }
}
