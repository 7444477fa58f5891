/*
 * Parses light animation files into per-channel, per-LED arrays of red, green and blue bytes
 * indexed by animation step. loadHSL reads one LED per line, each line listing packed 24-bit
 * colors for every step, and fills channels in order. loadVixenCSV reads one step per line, each
 * line listing r,g,b triples for every LED across all channels in order. In both cases
 * channelsizes gives the LED count of each channel and fixes how flat file positions map to
 * channel and LED.
 */
using System;
using System.IO;
using System.Linq;

namespace com.telbeno.hardware.light
{

    public class LightLoader
    {

        /// <summary>
        /// Channels appear in the order of the channelsizes argument used to load them.
        /// </summary>
        public class LightSequence
        {
            public LightChannel[] channels;
        }

        public class LightChannel
        {
            public LightLed[] lights;
        }

        // light is composing of multiple Light Leds
        public class LightLed
        {
            // byte for each animation step
            public byte[] r;
            /// <summary>
            /// g and b always have the same length as r, one entry per animation step.
            /// </summary>
            public byte[] g;
            public byte[] b;
        }

        /// <summary>
        /// Each non-blank line is one LED. Each number is a packed color, e.g. 16711680 (0xFF0000)
        /// gives r=255, g=0, b=0, and bits above 24 are ignored. Only the first channel is
        /// allocated up front; the next one is created when the current one fills. Lines can hold
        /// different step counts.
        /// </summary>
        public static LightSequence loadHSL(string filename, int[] channelsizes)
        {
            var i = 0;
            var j = 0;
            var sequence = new LightSequence();

            sequence.channels = new LightChannel[channelsizes.Length];
            sequence.channels[0] = new LightChannel();
            sequence.channels[0].lights = new LightLed[channelsizes[0]];

            foreach (var line in File.ReadLines(filename))
            {
                if (!string.IsNullOrEmpty(line))
                {
                    var colors = line.Split(' ').Select(s => long.Parse(s)).ToArray();
                    var led = new LightLed();
                    led.r = new byte[colors.Length];
                    led.g = new byte[colors.Length];
                    led.b = new byte[colors.Length];
                    for (var l = 0; l < colors.Length; l++)
                    {
                        led.r[l] = (byte)((colors[l] & 0xFF0000) >> 16);
                        led.g[l] = (byte)((colors[l] & 0x00FF00) >> 8);
                        led.b[l] = (byte)(colors[l] & 0x0000FF);
                    }
                    sequence.channels[j].lights[i] = led;
                    i++;
                    // With sizes {16,10}, the 16th LED makes i reach 16 and moves on to channel 1.
                    // The last channel never advances, so lines beyond its size throw
                    // IndexOutOfRangeException.
                    if (j != channelsizes.Length - 1 && i == channelsizes[j])
                    {
                        i = 0;
                        j++;
                        sequence.channels[j] = new LightChannel();
                        sequence.channels[j].lights = new LightLed[channelsizes[j]];
                    }
                }
            }
            return sequence;
        }

        public static LightSequence loadVixenCSV(string filename, int[] channelsizes)
        {
            // The file is read twice. This count includes blank lines, which the loop below skips,
            // so steps beyond the last non-blank line stay zero.
            var time = File.ReadLines(filename).ToArray().Length;
            var sequence = new LightSequence();

            sequence.channels = new LightChannel[channelsizes.Length];
            for (var i = 0; i < sequence.channels.Length; i++)
            {
                sequence.channels[i] = new LightChannel();
                sequence.channels[i].lights = new LightLed[channelsizes[i]];
                for (var l = 0; l < channelsizes[i]; l++)
                {
                    sequence.channels[i].lights[l] = new LightLed();
                    sequence.channels[i].lights[l].r = new byte[time];
                    sequence.channels[i].lights[l].g = new byte[time];
                    sequence.channels[i].lights[l].b = new byte[time];
                }
            }

            var step = 0;
            foreach (var line in File.ReadLines(filename))
            {
                // Each line restarts at channel 0, LED 0 because every line is a complete step
                // across all channels.
                var channel = 0;
                if (!string.IsNullOrEmpty(line))
                {
                    // The cast to byte below keeps only the low 8 bits, e.g. 256 becomes 0.
                    var ledsColors = line.Split(',').Select(s => int.Parse(s)).ToArray();
                    var light = 0;
                    for (var lc = 0; lc < ledsColors.Length; lc += 3)
                    {
                        // A line with more triples than total LEDs, or a value count that is not a
                        // multiple of three, throws IndexOutOfRangeException; a shorter line
                        // leaves the remaining LEDs at zero for that step.
                        var lightLed = sequence.channels[channel].lights[light];
                        lightLed.r[step] = (byte)ledsColors[lc];
                        lightLed.g[step] = (byte)ledsColors[lc + 1];
                        lightLed.b[step] = (byte)ledsColors[lc + 2];
                        light++;
                        if (light == channelsizes[channel])
                        {
                            channel++;
                            light = 0;
                        }
                    }
                    step++;
                }
            }
            return sequence;
        }
    }

}
