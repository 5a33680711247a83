// Stand-in for RJCP.SerialPortStream, which no registry serves: a serial port as a Stream, handing
// on to System.IO.Ports.SerialPort.
using System;
using System.IO;

namespace RJCP.IO.Ports
{
    public enum Parity
    {
        None,
        Odd,
        Even,
        Mark,
        Space
    }

    public enum StopBits
    {
        One,
        One5,
        Two
    }

    public enum Handshake
    {
        None,
        XOn,
        Rts,
        RtsXOn
    }

    /// <summary>
    /// A serial port read and written as a Stream. As in the library, a read that times out
    /// returns no bytes (ReadByte gives -1) instead of throwing; ReadLine throws TimeoutException.
    /// Once disposed, reads, writes and buffer calls throw ObjectDisposedException.
    /// </summary>
    public class SerialPortStream : Stream
    {
        private readonly System.IO.Ports.SerialPort port = new System.IO.Ports.SerialPort();
        private bool disposed;

        private System.IO.Ports.SerialPort OpenPort => disposed ? throw new ObjectDisposedException(nameof(SerialPortStream)) : port;

        public string PortName
        {
            get { return port.PortName; }
            set { port.PortName = value; }
        }

        public int BaudRate
        {
            get { return port.BaudRate; }
            set { port.BaudRate = value; }
        }

        public Parity Parity
        {
            get { return (Parity)port.Parity; }
            set { port.Parity = (System.IO.Ports.Parity)value; }
        }

        public StopBits StopBits
        {
            get { return port.StopBits == System.IO.Ports.StopBits.Two ? StopBits.Two : port.StopBits == System.IO.Ports.StopBits.OnePointFive ? StopBits.One5 : StopBits.One; }
            set { port.StopBits = value == StopBits.Two ? System.IO.Ports.StopBits.Two : value == StopBits.One5 ? System.IO.Ports.StopBits.OnePointFive : System.IO.Ports.StopBits.One; }
        }

        public Handshake Handshake
        {
            get { return (Handshake)port.Handshake; }
            set { port.Handshake = (System.IO.Ports.Handshake)value; }
        }

        /// <summary>
        /// The line end that ReadLine reads up to and strips.
        /// </summary>
        public string NewLine
        {
            get { return port.NewLine; }
            set { port.NewLine = value; }
        }

        public bool IsOpen => port.IsOpen;

        /// <summary>
        /// The bytes received and not yet read.
        /// </summary>
        public int BytesToRead => OpenPort.BytesToRead;

        public override bool CanRead => true;

        public override bool CanWrite => true;

        public override bool CanSeek => false;

        public override bool CanTimeout => true;

        /// <summary>
        /// Milliseconds a read waits for data.
        /// </summary>
        public override int ReadTimeout
        {
            get { return port.ReadTimeout; }
            set { port.ReadTimeout = value; }
        }

        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public void Open()
        {
            OpenPort.Open();
        }

        public void DiscardInBuffer()
        {
            OpenPort.DiscardInBuffer();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            try
            {
                return OpenPort.Read(buffer, offset, count);
            }
            catch (TimeoutException)
            {
                return 0;
            }
        }

        public override int ReadByte()
        {
            var buffer = new byte[1];
            return Read(buffer, 0, 1) == 1 ? buffer[0] : -1;
        }

        public string ReadLine()
        {
            return OpenPort.ReadLine();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            OpenPort.Write(buffer, offset, count);
        }

        public void Write(string text)
        {
            OpenPort.Write(text);
        }

        /// <summary>
        /// Waits until the bytes written have been sent.
        /// </summary>
        public override void Flush()
        {
            OpenPort.BaseStream.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                disposed = true;
                port.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
