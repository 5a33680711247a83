/*
 * Connects a serial port to the MQTT-SN packet parser. A background loop reads bytes from the port
 * and feeds them to an MqttsnBytes2Packet that is given GatewayUdpBridge.StaticSocketSend as its
 * output. Send writes outgoing raw packets straight to the port. The loop also handles recovery:
 * while the port is closed it clears the parser and retries opening, and after a parser error it
 * discards incoming bytes until a read times out. Start launches the loop, and Stop clears
 * shouldRun and waits for the loop to finish.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;

using MqttSnUdpBridge.Device;
using MqttSnUdpBridge.Packet;
using TelsaNo;

namespace MqttSnUdpBridge.Device
{
    public class MqttsnSerialDevice : LogHelper, IDisposable
    {
        SerialPort uart;
        /// <summary>
        /// Read only at the top of each loop pass, so a stop request takes effect after the current
        /// read, timeout or reopen sleep finishes.
        /// </summary>
        bool shouldRun = false;
        Task uartTask = null;
        GatewayUdpBridge parent;
        NorleRioInterfaceConfig config;
        MqttsnBytes2Packet packetParser;

        public void Dispose()
        {
            shouldRun = false;
            uartTask?.Dispose();
            uart?.Dispose();
            packetParser?.Dispose();
        }

        readonly int UartReopenPeriod = 2000;

        /// <summary>
        /// Builds the port from the configured name and baud rate with no parity, one stop bit and
        /// no handshake; the port is not opened here.
        /// </summary>
        public MqttsnSerialDevice(GatewayUdpBridge parent, NorleRioInterfaceConfig config)
        {
            this.config = config;
            this.parent = parent;

            uart = new SerialPort(this.config.SerialPortString, this.config.BaudRate, Parity.None);
            packetParser = new MqttsnBytes2Packet("uart", "socket", GatewayUdpBridge.StaticSocketSend, parent);

            uart.Handshake = Handshake.None;
            uart.StopBits = StopBits.One;

        }

		/// <summary>
		/// Drops the packet with an error dump when the port is closed. A write that throws
		/// InvalidOperationException closes the port, and the read loop then treats it as lost and
		/// starts reopening it.
		/// </summary>
		public void Send(MqttsnRawPacket pkt)
		{
            var bClose = false;
            if(!uart.IsOpen)
            {
                pkt.HexDump(LogLevel.Error, "uart-is-gone"); // socket
                return;
            }

            pkt.HexDump(LogLevel.Trace);
            try
            {
                uart.Write(pkt.DataBytes, 0, pkt.DataBytes.Length);
                return;
            }
             catch (InvalidOperationException soe)
            {
                bClose = true;
                pkt.HexDump(LogLevel.Error, uart.PortName + ": error: " + soe.Message); // socket
            }
            if(bClose) uart.Close();
        }

		public bool IsOpen => uart.IsOpen;

        /// <summary>
        /// Returns true once the port opens; any exception is logged as the port still missing and
        /// yields false, so the caller sleeps UartReopenPeriod milliseconds and retries.
        /// </summary>
        bool Reconnect()
        {
            try
            {
                uart.Open();
                LogInfo("uart: {0} restored", uart.PortName);
                return true;
            }
            catch (Exception)
            {
                LogInfo("uart: {0} still not present", uart.PortName);
            }
            return false;
        }

        /// <summary>
        /// An IOException from closing is ignored so the loop can go straight on to reopening.
        /// </summary>
        void CloseUart()
        {
            try
            {
                uart.Close();
            }            
            catch (IOException)
            {
                // do not do anything
            }
        }

        void SerialTask()
        {
            // Set when a read shows the device is gone; the port is closed at the top of the next
            // pass rather than inside the catch.
            var bClosedErrorOccured = false;
            // True while in flush mode, where received bytes are logged and discarded instead of
            // parsed, until a read timeout clears it.
            var bAnError = false;
            var nReadTimeout = packetParser.InitialTimeout;
            var rxData = new byte[MqttsnRawPacket.MaxRxTx];
            while (true)
            {
                if (!shouldRun)
                {
                    LogInfo("uart: {0} stop acknowledged", uart.PortName);
                    return;
                }

                // if any errors were noticed, close the serial port
                if (bClosedErrorOccured)
                {
                    bClosedErrorOccured = false;
                    CloseUart();
                }

                if (!uart.IsOpen)
                {
                    // Clearing the parser here keeps a partial packet from before the loss from
                    // being joined with bytes read after reopening.
                    packetParser.Clear();
                    // if it is not reopenned, try to open it
                    if (!Reconnect())
                    {
                        Thread.Sleep(UartReopenPeriod);
                        continue;
                    }
                }
                
                var nCnt = packetParser.RxNeedCount;

                // A negative count means the parser cannot use what it holds; it is reset, flush
                // mode starts and the short timeout is used.
                if (nCnt < 0)
                {
                    // not valid char was dropped on the floor
                    packetParser.Clear();
                    bAnError = true;
                    nCnt = packetParser.RxNeedCount;
                    nReadTimeout = packetParser.ShortTimeout;
                }

                // read nCnt bytes from the device
                var nActualRead = 0;
                try
                {
                    // Read waits up to the timeout; if nothing comes it throws TimeoutException,
                    // handled below.
                    uart.ReadTimeout = nReadTimeout;
                    nActualRead = uart.Read(rxData, 0, nCnt);
                }
                // no bytes received, so do the timeout processing
                catch (TimeoutException)
                {
                    // A timeout means the line went quiet, so flush mode ends here and
                    // TimeoutCheck lets the parser deal with any partial packet; the idle notice
                    // is logged only if nothing was buffered before the check.
                    bAnError = false;

                    nActualRead = 0;
                    var bWasNoData = (packetParser.BytesPresent == 0);

                    packetParser.TimeoutCheck();
                    if (bWasNoData)
                        LogTickTock(LogLevel.Info, 1, uart.PortName + ": idle");

                    nReadTimeout = packetParser.CurrentTimeout;
                }
                // I/O Exception or disconnected
                catch (Exception xcp)
                {
                    nActualRead = 0;

                    // disconnected
                    if(xcp is IOException || xcp is InvalidOperationException || xcp is UnauthorizedAccessException)
                    {
                        LogError("uart-{0}: disconnected", uart.PortName);

                        packetParser.Clear();
                        bClosedErrorOccured = true;

                        // notify UI, that disconnect has happened
                        parent.OnDeviceDisconnected(new DeviceDisconnectedArgs() { Device = uart.PortName });
                    }
                }

                // if anything was received process it
                if (nActualRead != 0)
                {

                    // if error occured, flush all rx data
                    if (bAnError)
                    {
                        LogHexDump(LogLevel.Error, uart.PortName + ": error flushing, rx data", rxData);
                        nReadTimeout = packetParser.ShortTimeout;
                    }
                    else
                    {
                        var nRv = packetParser.ProcessBytes(rxData, 0, nActualRead);
                        if(nRv > 0)
                        {
                            nReadTimeout = nRv;
                        }
                        else
                        {
                            bAnError = true;
                            nReadTimeout = packetParser.ShortTimeout;
                        }
                    }
                }
            }
        }

		private static void StaticSerialTask(object o)
			=> ((MqttsnSerialDevice)o).SerialTask();

        /// <summary>
        /// Stopping the loop first matters, because a running loop that saw the port closed would
        /// reopen it. Pending input and output are discarded before closing.
        /// </summary>
        public void Disconnect()
        {
            Stop();
            if (uart.IsOpen)
            {
                uart.DiscardInBuffer();
                uart.DiscardOutBuffer();
                uart.Close();
            }
        }

        /// <summary>
        /// Opens the port once and reports success; a failure is logged with the exception message
        /// and returns false, and the read loop will still try to open the port itself.
        /// </summary>
        public bool Connect()
        {
            LogInfo("uart: {0} @ {1}", uart.PortName, uart.BaudRate);

            var rv = false;
            try
            {
                uart.Open();
                rv = true;
            }
            catch (Exception exc)
            {
                LogError("open-uart: {0} @ {1}, Fail: {2}", uart.PortName, uart.BaudRate, exc.Message);
            }
            return rv;
        }

        /// <summary>
        /// shouldRun is set before the task is created so the loop's first check does not exit at
        /// once.
        /// </summary>
        public bool Start()
        {
            LogInfo("uart: {0} start", uart.PortName);
            shouldRun = false;
            try
            {
                shouldRun = true;
                uartTask = Task.Factory.StartNew(() => StaticSerialTask(this));
                return true;
            }
            catch (IOException)
            {
                LogError("uart failed to start: " + uart.PortName);
                return false;
            }
        }

        /// <summary>
        /// Blocks until the loop returns, which can take up to the current read timeout or the
        /// reopen sleep.
        /// </summary>
        public void Stop()
        {
            LogInfo("uart: {0} stop", uart.PortName);
            shouldRun = false;
            if (uartTask != null)
                Task.WaitAll(uartTask);
        }

    }
}
