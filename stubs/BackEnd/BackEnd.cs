// Stand-in for BackEnd, the touch controller on its I2C bridge (a device, not rebuilt here): each
// device is a 64 KiB register map that is read, written and streamed as the controller would be.
using System;
using System.Collections.Generic;
using System.Threading;

namespace BackEnd
{
    public static class DeviceDictionary
    {
        private static readonly Dictionary<int, DeviceWrapper> devices = new Dictionary<int, DeviceWrapper>();

        /// <summary>
        /// Returns the device stored under the key, made on first use.
        /// </summary>
        public static DeviceWrapper GetDevDict(int key)
        {
            lock (devices)
            {
                if (!devices.TryGetValue(key, out DeviceWrapper device))
                {
                    device = new DeviceWrapper();
                    devices[key] = device;
                }
                return device;
            }
        }
    }

    public class DeviceWrapper
    {
        private readonly byte[] registers = new byte[0x10000];
        private Timer streamingTimer;

        /// <summary>
        /// The blocks read on each streaming tick, in order: start address (hex, "0x0200") and
        /// byte count.
        /// </summary>
        public List<(string Address, int Length)> StreamingBlocks { get; set; } = new List<(string Address, int Length)>();

        /// <summary>
        /// Receives each streamed frame: the bytes of all the blocks, joined in order.
        /// </summary>
        public Action<List<byte>> FrameReceived { get; set; }

        /// <summary>
        /// Returns the 4-byte reply header, then length bytes of the map from the address.
        /// </summary>
        public byte[] I2CRead(string address, int length)
        {
            byte[] reply = new byte[4 + length];
            lock (registers)
            {
                Array.Copy(registers, ToIndex(address), reply, 4, length);
            }
            return reply;
        }

        public void CommsWrite(string address, byte[] data)
        {
            lock (registers)
            {
                data.CopyTo(registers, ToIndex(address));
            }
        }

        public void StartStreaming(int intervalMs)
        {
            StopStreaming();
            streamingTimer = new Timer(state => Stream(), null, 0, intervalMs);
        }

        public void StopStreaming()
        {
            streamingTimer?.Dispose();
            streamingTimer = null;
        }

        private void Stream()
        {
            List<byte> frame = new List<byte>();
            lock (registers)
            {
                foreach ((string Address, int Length) block in StreamingBlocks)
                {
                    frame.AddRange(new ArraySegment<byte>(registers, ToIndex(block.Address), block.Length));
                }
            }
            FrameReceived?.Invoke(frame);
        }

        private static int ToIndex(string address)
        {
            return Convert.ToInt32(address, 16);
        }
    }
}
