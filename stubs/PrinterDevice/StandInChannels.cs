/*
 * The program's own USB and Bluetooth channels with their device connection pointed at a
 * PrinterDevice on 127.0.0.1: each overrides only the step that opens the stream (CreateFile on a
 * USB device path, or the RFCOMM connect); device choice, reader thread, framing and replies run
 * through the channel's own code.
 */
using System.IO;
using System.Net.Sockets;
using PelriRio.Print.Channel;

namespace PrinterDevice
{
    public class StandInUsbChannel : BRAVATIXChannelUsb
    {
        private readonly int port;

        public StandInUsbChannel(int port, string name) : base("standin:" + port)
        {
            this.port = port;
            PrinterName = name;
        }

        protected override Stream OpenDevStream()
        {
            return new TcpClient("127.0.0.1", port).GetStream();
        }
    }

    public class StandInSppChannel : BRAVATIXChannelSpp
    {
        private readonly int port;

        public StandInSppChannel(int port, string name)
        {
            this.port = port;
            PrinterName = name;
        }

        protected override NetworkStream ConnectStream()
        {
            return new TcpClient("127.0.0.1", port).GetStream();
        }
    }
}
