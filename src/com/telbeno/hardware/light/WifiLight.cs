/*
 * Sends LED frames over UDP to a networked light at the configured ip and port. writeFrame repacks
 * the four channel arrays (right, top, left, belly) into one 150-byte datagram laid out as belly,
 * left, top, right and belly again. Within each three-byte group the bytes are stored in reverse,
 * left runs backwards, and the second belly copy is fully reversed. When the light is disabled, a
 * datagram of zeros is sent instead. The attach, detach, reset and background-loop methods do
 * nothing.
 */
using System;
using System.Net.Sockets;
using com.telbeno.common;
using com.telbeno.common.hal;
using com.telbeno.common.io;
using com.telbeno.common.light;

namespace com.telbeno.hardware.light
{
    public class WifiLight : ILight, HALInterface
    {
        private WifiLightConfig _config;
        private bool _enabled;

        public class WifiLightConfig
        {
            public string ip;
            public int port;
        }


        public Type configClass
        {
            get
            {
                return typeof(WifiLightConfig);
            }
        }

        public object selectedConfigItem
        {
            get
            {
                return _config;
            }
        }

        UdpClient sendClient;

        public void initialize(IOEventManager eventManager, object config)
        {
            _config = (WifiLightConfig)config;
            // writeFrame depends on both _config and sendClient, so initialize must run first.
            sendClient = new UdpClient();
        }

        public void attach()
        {
        }

        public void detach(bool waitForDispose = false)
        {
        }

        public void reset()
        {
        }

        public void setEnabled(bool enabled)
        {
            // Clears the packed buffer only on the change from enabled to disabled; writeFrame
            // sends emptyleds while disabled and rewrites all 150 bytes once re-enabled.
            if (_enabled && !enabled)
            {
                for (var i = 0; i < emptyleds.Length; i++)
                {
                    remoteleds[i] = emptyleds[i];
                }
            }
            _enabled = enabled;
        }

        public void stopBackgroundLoop()
        {
        }

        private byte[] remoteleds = new byte[end];
        private byte[] emptyleds = new byte[end];

        /// <summary>
        /// Sizes are in bytes: belly 12 (4 LEDs), side 48 (16 LEDs), top 30 (10 LEDs), matching
        /// Qb029Utils.channelSizes. The offsets are 0, 12, 60, 90 and 138, and end is 150.
        /// </summary>
        const int bellySize = 12;
        const int sideSize = 48;
        const int topSize = 30;

        const int belly1Start = 0;
        const int leftStart = bellySize;

        const int topStart = bellySize + sideSize;
        const int rightStart = bellySize + sideSize + topSize;

        const int belly2Start = bellySize + sideSize + topSize + sideSize;

        const int end = bellySize + sideSize + topSize + sideSize + bellySize;

        /// <summary>
        /// Inputs are ordered right, top, left, belly and must hold at least 48, 30, 48 and 12
        /// bytes, or an IndexOutOfRangeException is thrown.
        /// </summary>
        public void writeFrame(ref Byte[][] grbValues)
        {
            if (!_enabled)
            {
                sendClient.Send(emptyleds, emptyleds.Length, _config.ip, _config.port);
                return;
            }

            byte[] right = grbValues[0];
            byte[] top = grbValues[1];
            byte[] left = grbValues[2];
            byte[] belly = grbValues[3];

            int l = 0;
            // Each triple is reversed, e.g. belly bytes 10, 20, 30 are stored at offsets 0, 1, 2
            // as 30, 20, 10.
            for (var i = belly1Start; i < bellySize; i += 3)
            {
                remoteleds[i + 2] = belly[l++];
                remoteleds[i + 1] = belly[l++];
                remoteleds[i] = belly[l++];
            }

            // Reads left from its last byte down, so offset 12 gets left[47], 13 gets left[46] and
            // 14 gets left[45]; this reverses both the LED order and the bytes within each LED.
            l = sideSize - 1;
            for (var i = leftStart; i < topStart; i += 3)
            {
                remoteleds[i] = left[l--];
                remoteleds[i + 1] = left[l--];
                remoteleds[i + 2] = left[l--];
            }

            l = 0;
            for (var i = topStart; i < rightStart; i += 3)
            {
                remoteleds[i + 2] = top[l++];
                remoteleds[i + 1] = top[l++];
                remoteleds[i] = top[l++];
            }

            l = 0;
            for (var i = rightStart; i < belly2Start; i += 3)
            {
                remoteleds[i + 2] = right[l++];
                remoteleds[i + 1] = right[l++];
                remoteleds[i] = right[l++];
            }

            // The second belly copy is reversed byte by byte: offset 138 gets belly[11] and offset
            // 149 gets belly[0].
            l = (bellySize) - 1;
            for (var i = belly2Start; i < end; i++)
            {
                remoteleds[i] = belly[l--];
            }

            sendClient.Send(remoteleds, remoteleds.Length, _config.ip, _config.port);
        }


        public int getSchema()
        {
            return 0;
        }

        /// <summary>
        /// Always reports attached, since attach and detach do nothing.
        /// </summary>
        public bool isAttached
        {
            get
            {
                return true;
            }
        }
    }
}
