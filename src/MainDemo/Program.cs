/*
 * Opens RS-485 port 3 at 115200 baud, sends a four-byte packet when TEST_TX is set, then, when
 * TEST_RX is set, receives with a timeout of 10000 and prints how many bytes arrived; the port is
 * closed only after a successful open.
 */
using System;
using Rs485Lib;

namespace MainDemo
{
    class Program
    {
        static void Main(string[] args)
        {
            const int RS485_PORT = 3;

            const bool TEST_RX = true;
            const bool TEST_TX = true;
            
            Rs485 rsPort = new Rs485(RS485_PORT, 115200);

            if (rsPort.openPort())
            {
                Console.WriteLine("Port Opened");
                byte[] packetTx = { 0x01, 0x02, 0x03, 0x04};

                if(TEST_TX)
                {
                    Console.WriteLine("send bytes");
                    rsPort.sendPacket(packetTx);
                }

                if (TEST_RX)
                {
                    byte[] packetRx = rsPort.receivePacketWithTimeout(10000);
                    // Null means the receive reported zero bytes, so nothing is printed.
                    if (packetRx != null)
                        Console.WriteLine("Received bytes:" + packetRx.Length);
                }
                rsPort.closePort();
            }
            else
            {
                Console.WriteLine("Error opening port");
            }
        }
    }
}
