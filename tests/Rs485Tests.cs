/*
 * Tests a serial-port library and the MainDemo program against a pseudo-terminal whose master side
 * plays the RS-485 device. xUnit builds a new instance for each test, so each test gets its own
 * terminal, with RS485_PORT3 pointing at its slave end, and Dispose closes it. Reads on the device
 * side have a time limit, so a silent peer fails an assertion instead of hanging.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Rs485Lib;
using Xunit;

namespace Tests
{
    // One class, so the tests that set RS485_PORT3 and the console never run at the same time.
    public class Rs485Tests : IDisposable
    {
        [DllImport("libc")] static extern int posix_openpt(int flags);
        [DllImport("libc")] static extern int grantpt(int fd);
        [DllImport("libc")] static extern int unlockpt(int fd);
        [DllImport("libc")] static extern IntPtr ptsname(int fd);
        [DllImport("libc")] static extern nint read(int fd, byte[] buf, nint count);
        [DllImport("libc")] static extern nint write(int fd, byte[] buf, nint count);
        [DllImport("libc")] static extern int close(int fd);
        [DllImport("libc")] static extern int setenv(string name, string value, int overwrite);

        // The master side of a pseudo-terminal plays the device; RS485_PORT3 names its other end.
        readonly int device = posix_openpt(0x902); // O_RDWR | O_NOCTTY | O_NONBLOCK

        public Rs485Tests()
        {
            // Both calls must come before code under test can open the slave end that ptsname
            // names.
            grantpt(device);
            unlockpt(device);
            setenv("RS485_PORT3", Marshal.PtrToStringAnsi(ptsname(device)), 1);
        }

        public void Dispose() => close(device);

        /// <summary>
        /// Reads one byte at a time from the non-blocking master, sleeping 10 ms when nothing is
        /// there, until count bytes arrive or 5 seconds pass; a short result then fails
        /// Assert.Equal.
        /// </summary>
        byte[] DeviceReads(int count)
        {
            var bytes = new List<byte>();
            byte[] one = new byte[1];
            for (var clock = Stopwatch.StartNew(); bytes.Count < count && clock.ElapsedMilliseconds < 5000;)
                if (read(device, one, 1) == 1)
                    bytes.Add(one[0]);
                else
                    Thread.Sleep(10);
            return bytes.ToArray();
        }

        void DeviceWrites(params byte[] bytes) => write(device, bytes, bytes.Length);

        static string RunMainDemo(Action deviceSide)
        {
            var output = new StringWriter();
            var console = Console.Out;
            // Console.Out is process-wide, so the demo's output is captured here and the finally
            // block restores it even if the demo throws.
            Console.SetOut(output);
            try
            {
                // The demo runs on a pool thread so the device side below can answer it
                // concurrently; its entry point gets one empty string array as args.
                var main = Task.Run(() => Assembly.Load("MainDemo").EntryPoint.Invoke(null, new object[] { new string[0] }));
                deviceSide();
                main.Wait();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void MainDemoSendsThePacketAndCountsTheReply()
        {
            string output = RunMainDemo(() =>
            {
                Assert.Equal(new byte[] { 0x01, 0x02, 0x03, 0x04 }, DeviceReads(4));
                DeviceWrites(0x10, 0x20, 0x30);
            });

            Assert.Equal("Port Opened\nsend bytes\nReceived bytes:3\n", output);
        }

        [Fact]
        public void MainDemoReportsAPortThatWontOpen()
        {
            // This replaces the path the constructor set; the next test's constructor sets it
            // again.
            setenv("RS485_PORT3", "/nonexistent/rs485", 1);

            Assert.Equal("Error opening port\n", RunMainDemo(() => { }));
        }

        [Fact]
        public void ReceiveGivesExactlyTheBytesThatCameElseNull()
        {
            var port = new Rs485(3, 115200);
            Assert.True(port.openPort());

            DeviceWrites(0xAA, 0x55, 0x00, 0xFF, 0x7E);
            Assert.Equal(new byte[] { 0xAA, 0x55, 0x00, 0xFF, 0x7E }, port.receivePacketWithTimeout(2000));
            // The first call took all five bytes, so nothing arrives within 100 ms and null is
            // expected.
            Assert.Null(port.receivePacketWithTimeout(100));

            Assert.Null(port.receivePacket());
            DeviceWrites(0x01, 0x02);
            // receivePacket is expected to return at once, with null when nothing is waiting, so
            // the bytes are given time to cross the terminal first.
            Thread.Sleep(200);
            Assert.Equal(new byte[] { 0x01, 0x02 }, port.receivePacket());

            port.closePort();
        }
    }
}
