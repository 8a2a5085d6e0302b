// Stand-in for FTDI's FTD2XX_NET managed wrapper (the FTDI USB chip): the one device is a TCP socket at the endpoint named by DM_DEVICE_ENDPOINT (host:port); unset or nothing listening = no device attached.
using System;
using System.Net.Sockets;

namespace FTD2XX_NET
{
    public class FTDI
    {
        public enum FT_STATUS
        {
            FT_OK,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED,
            FT_IO_ERROR
        }

        public class FT_PURGE
        {
            public const byte FT_PURGE_RX = 0x01;
            public const byte FT_PURGE_TX = 0x02;
        }

        // How long an open waits for the endpoint to accept.
        private const int ConnectTimeoutMs = 500;

        private TcpClient client;
        private NetworkStream stream;

        public bool IsOpen
        {
            get { return client != null; }
        }

        // Only one device can be attached: index 0.
        public FT_STATUS OpenByIndex(uint index)
        {
            Close();
            string endpoint = Environment.GetEnvironmentVariable("DM_DEVICE_ENDPOINT");
            if (index != 0 || string.IsNullOrEmpty(endpoint))
            {
                return FT_STATUS.FT_DEVICE_NOT_FOUND;
            }
            // The real driver opens the attached USB device at this index. Here the endpoint
            // string is split at its last colon instead, and a bracketed IPv6 host has its
            // brackets trimmed. A string with no colon, an empty host part such as ":9000", or a
            // port that is not a number gives FT_DEVICE_NOT_FOUND.
            int colon = endpoint.LastIndexOf(':');
            int port;
            if (colon <= 0 || !int.TryParse(endpoint.Substring(colon + 1), out port))
            {
                return FT_STATUS.FT_DEVICE_NOT_FOUND;
            }
            TcpClient c = new TcpClient();
            try
            {
                if (!c.ConnectAsync(endpoint.Substring(0, colon).Trim('[', ']'), port).Wait(ConnectTimeoutMs))
                {
                    c.Dispose();
                    return FT_STATUS.FT_DEVICE_NOT_FOUND;
                }
                c.NoDelay = true;
                client = c;
                stream = c.GetStream();
                return FT_STATUS.FT_OK;
            }
            catch (Exception)
            {
                c.Dispose();
                return FT_STATUS.FT_DEVICE_NOT_FOUND;
            }
        }

        public FT_STATUS Close()
        {
            if (client != null)
            {
                client.Dispose();
                client = null;
                stream = null;
            }
            return FT_STATUS.FT_OK;
        }

        // Bytes waiting to be read; a device that went away (peer closed: readable, yet nothing available after the poll) is an I/O error.
        public FT_STATUS GetRxBytesAvailable(ref uint rxQueue)
        {
            rxQueue = 0;
            if (client == null)
            {
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            }
            try
            {
                Socket s = client.Client;
                int available = s.Available;
                if (available == 0 && s.Poll(0, SelectMode.SelectRead) && (available = s.Available) == 0)
                {
                    return FT_STATUS.FT_IO_ERROR;
                }
                rxQueue = (uint)available;
                return FT_STATUS.FT_OK;
            }
            catch (Exception)
            {
                return FT_STATUS.FT_IO_ERROR;
            }
        }

        // Reads what is available now, up to numBytesToRead; never waits.
        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            numBytesRead = 0;
            uint available = 0;
            FT_STATUS status = GetRxBytesAvailable(ref available);
            if (status != FT_STATUS.FT_OK)
            {
                return status;
            }
            int count = (int)Math.Min(Math.Min(available, numBytesToRead), (uint)dataBuffer.Length);
            try
            {
                while ((int)numBytesRead < count)
                {
                    int n = stream.Read(dataBuffer, (int)numBytesRead, count - (int)numBytesRead);
                    if (n <= 0)
                    {
                        return FT_STATUS.FT_IO_ERROR;
                    }
                    numBytesRead += (uint)n;
                }
                return FT_STATUS.FT_OK;
            }
            catch (Exception)
            {
                return FT_STATUS.FT_IO_ERROR;
            }
        }

        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            numBytesWritten = 0;
            if (client == null)
            {
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            }
            try
            {
                stream.Write(dataBuffer, 0, numBytesToWrite);
                stream.Flush();
                numBytesWritten = (uint)numBytesToWrite;
                return FT_STATUS.FT_OK;
            }
            catch (Exception)
            {
                return FT_STATUS.FT_IO_ERROR;
            }
        }

        // RX: drops the bytes waiting to be read. TX: writes are not buffered, nothing to drop.
        public FT_STATUS Purge(uint purgemask)
        {
            if (client == null)
            {
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            }
            if ((purgemask & FT_PURGE.FT_PURGE_RX) != 0)
            {
                uint available = 0;
                FT_STATUS status = GetRxBytesAvailable(ref available);
                if (status != FT_STATUS.FT_OK)
                {
                    return status;
                }
                if (available > 0)
                {
                    uint read = 0;
                    return Read(new byte[available], available, ref read);
                }
            }
            return FT_STATUS.FT_OK;
        }
    }
}
