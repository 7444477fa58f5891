/*
 * Builds playable native LED patterns from the sequences listed in a directory's sequences.json.
 * loadAllSequences turns each entry's channel names into LED counts and device names, loads the
 * matching CSV with LightLoader.loadVixenCSV and converts it with createPattern. The result is
 * keyed by sequence name, and entries that fail at any step are logged and left out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Quixant.LibQLed;
using com.telbeno.common.log;
using com.telbeno.common.utils;

namespace com.telbeno.hardware.light
{
    public class Qb029Utils
    {
        private static ILog logger = LoggerFactory.getLogger(typeof(Qb029Utils));

        public class Item
        {
            public LightLoader.LightSequence sequence;
            public Pattern pattern;
            public string deviceTarget;
            public bool playing;
        }

        public class SequencesJson
        {
            public SequencesJsonItem[] sequences;
        }

        public class SequencesJsonItem
        {
            public string name;
            public string channels;
        }

        public enum CHANNEL : int { RIGHT = 0, TOP = 1, LEFT = 2, BELLY = 3 };

        /// <summary>
        /// Indexed by CHANNEL value: RIGHT 16, TOP 10, LEFT 16 and BELLY 4 LEDs.
        /// </summary>
        public static int[] channelSizes = new int[4] { 16, 10, 16, 4 };


        /// <summary>
        /// The frame count comes from the first LED's red array, so every LED must have at least
        /// that many steps. Each frame of each channel is written with a duration argument of 50,
        /// and LedInfo receives the colors in green, red, blue order.
        /// </summary>
        public static Pattern createPattern(LightLoader.LightSequence sequence)
        {
            var channelsizes = sequence.channels.Select(c => c.lights.Length).ToArray();
            var frames = sequence.channels[0].lights[0].r.Length;

            var pattern = Pattern.Create(channelsizes);

            for (var f = 0; f < frames; f++)
            {
                var channels = channelsizes.Length;
                for (var ch = 0; ch < channels; ch++)
                {
                    var channel = sequence.channels[ch].lights;
                    var channelsize = pattern[ch];
                    var dest = new LedInfo[channelsize];
                    for (var l = 0; l < channelsize; l++)
                    {
                        var light = channel[l];
                        dest[l] = new LedInfo(light.g[f], light.r[f], light.b[f]);
                    }
                    pattern.EditFrame(f, ch, 50, dest);
                }
            }
            return pattern;
        }

        public static Dictionary<string, Item> loadAllSequences(string directory)
        {
            Dictionary<string, Item> sequences = new Dictionary<string, Item>();
            var sequencesconfig = JsonUtils.loadJson<SequencesJson>(Path.Combine(directory, "sequences.json"));
            foreach (var e in sequencesconfig.sequences)
            {
                try
                {
                    // e.g. "LEFT,BELLY" gives sizes {16,4} and device targets "qb029,2 qb029,3".
                    // Enum.Parse throws on a name that is not a CHANNEL member, and the catch
                    // below skips the entry.
                    var channels = e.channels.Split(',');
                    var channelsizes = new int[channels.Length];
                    string deviceTargets = "";
                    for (var i = 0; i < channelsizes.Length; i++)
                    {
                        var channel = (int)Enum.Parse(typeof(CHANNEL), channels[i]);
                        channelsizes[i] = channelSizes[channel];
                        deviceTargets += "qb029," + Convert.ToString(channel) + " ";
                    }
                    deviceTargets = deviceTargets.Trim();
                    // Each sequence is read from <name>.csv in the same directory as
                    // sequences.json.
                    var filename = Path.Combine(new string[] { directory, e.name + ".csv" });

                    Item item = new Item();
                    item.sequence = LightLoader.loadVixenCSV(filename, channelsizes);
                    logger.DEBUG(LogCategory.DISABLED, "Registering sequence ", e.name, " ", e.channels, " ", deviceTargets);
                    item.pattern = createPattern(item.sequence);
                    item.deviceTarget = deviceTargets;
                    // Add throws on a duplicate name, so the first entry under that name is kept
                    // and a later one is logged and skipped.
                    sequences.Add(e.name, item);
                }
                catch (Exception ex)
                {
                    logger.DEBUG(LogCategory.DISABLED, "Failed registering sequence ", e.name, " ", e.channels);
                    logger.EXCEPTION(LogCategory.DISABLED, ex);
                }
            }
            return sequences;
        }


    }
}
