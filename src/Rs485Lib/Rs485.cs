/*
 * Wraps native RS-485 functions from a Windows DLL behind an instance that keeps one Port struct
 * holding the port number and baud rate. Callers open the port, send or receive, then close it,
 * and each native call gets that same struct by reference.
 */
using System.Runtime.InteropServices;

namespace Rs485Lib
{
    public struct Port
    {
        public int cport_nr; // port number
        public int bdrate;  // baud rate
    }
    public class Rs485
    {
        [DllImport("librs485_windows_amd64.dll")]
        public static extern int rs485OpenPort(ref Port pPort);
        [DllImport("librs485_windows_amd64.dll")]
        public static extern int rs485SendPacket(ref Port pPort, byte[] buff, int size);
        [DllImport("librs485_windows_amd64.dll")]
        public static extern int rs485ReceiveWithTimeout(ref Port pPort, byte[] bufferRx, int size, int timeout);
        [DllImport("librs485_windows_amd64.dll")]
        public static extern int rs485Receive(ref Port pPort, byte[] bufferRx, int size);
        [DllImport("librs485_windows_amd64.dll")]
        public static extern void rs485ClosePort(ref Port pPort);

        private Port port;
        
        public Rs485(int portNumber, int baud)
        {
            port.cport_nr = portNumber;
            port.bdrate = baud;
        }

        public bool openPort()
        {
            // A native return of 1 counts as failure: the port is closed before returning false,
            // and any other value counts as success.
            if (rs485OpenPort(ref port) == 1)
            {
                rs485ClosePort(ref port);
                return false;
            }
            return true;
        }

        public int sendPacket(byte[] packet)
        {
            return rs485SendPacket(ref port, packet, packet.Length);
        }

        public byte[] receivePacketWithTimeout(int timeout)
        {
            // Data goes into a fixed 4096-byte buffer, and only the first len bytes are copied
            // into a right-sized array, so len 4 gives four bytes; zero gives null.
            byte[] packet = new byte[4096];
            int len = rs485ReceiveWithTimeout(ref port, packet, 4096, timeout);

            if(len != 0)
            {
                byte[] data = new byte[len];
                for (int i = 0; i < len; i++)
                    data[i] = packet[i];
                return data;
            }
            return null;
        }

        public byte[] receivePacket()
        {
            byte[] packet = new byte[4096];
            // The copy rule is the same as in the timed receive, just without a timeout.
            int len = rs485Receive(ref port, packet, 4096);

            if (len != 0)
            {
                byte[] data = new byte[len];
                for (int i = 0; i < len; i++)
                    data[i] = packet[i];
                return data;
            }
            return null;
        }

        public void closePort()
        {
            rs485ClosePort(ref port);
        }
    
    };
}
