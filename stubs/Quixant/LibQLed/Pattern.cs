// Stand-in for Quixant LibQLed's Pattern, an LED animation built frame by frame for a set of
// channels (one LED strip each). It only holds the frames: nothing is sent to an LED controller.
using System.Collections.Generic;

namespace Quixant.LibQLed
{
    public class Pattern
    {
        private readonly int[] channelSizes;
        private readonly List<int> durations = new List<int>();
        private readonly List<LedInfo[][]> frames = new List<LedInfo[][]>();

        private Pattern(int[] channelSizes)
        {
            this.channelSizes = (int[]) channelSizes.Clone();
        }

        public static Pattern Create(int[] channelSizes)
        {
            return new Pattern(channelSizes);
        }

        /// <summary>
        /// The number of LEDs of a channel.
        /// </summary>
        public int this[int channel] => channelSizes[channel];

        /// <summary>
        /// Sets the LEDs of one channel in a frame and the frame's duration in ms, adding frames up
        /// to this one where needed.
        /// </summary>
        public void EditFrame(int frame, int channel, int duration, LedInfo[] leds)
        {
            while (frames.Count <= frame)
            {
                frames.Add(new LedInfo[channelSizes.Length][]);
                durations.Add(0);
            }

            frames[frame][channel] = (LedInfo[]) leds.Clone();
            durations[frame] = duration;
        }
    }
}
