/*
 * Formats numbers, fractions and dates as ASCII digits straight into a caller-supplied byte array,
 * with no strings in between. Each writer takes a start position and returns the index just past
 * its last byte, so calls chain by feeding each result into the next call. Integers go through
 * numberToBuffer, which writes digits backwards and then reverses them in place. Fixed-width
 * fields pair fillZeros with numberToBuffer to pad to a set digit count. The caller must size the
 * buffer; nothing here checks bounds.
 */
using System;
using com.telbeno.cabinet.data_structures;
using com.telbeno.utils;
using UnityEngine;

namespace com.telbeno.common.log
{
    public class BufferUtils
    {
        /// <summary>
        /// Single ASCII bytes written by the formatters below; ZERO is also the base that a digit
        /// value 0 to 9 is added to.
        /// </summary>
        public const byte ZERO = (byte)'0';
        public const byte COLON = (byte)':';
        public const byte DASH = (byte)'-';
        public const byte SPACE = (byte)' ';
        public const byte COMMA = (byte)',';
        public const byte QUOTE = (byte)'\"';

        // we got rid of string format and division because they are slow and allocate memory


        // converts int to bytes, returns written size
        public static int numberToBuffer(short value, byte[] buffer, int offset)
        {
            return numberToBuffer((long)value, buffer, offset);
        }

        public static int numberToBuffer(ushort value, byte[] buffer, int offset)
        {
            return numberToBuffer((ulong)value, buffer, offset);
        }

        public static int numberToBuffer(int value, byte[] buffer, int offset)
        {
            return numberToBuffer((long)value, buffer, offset);
        }

        public static int numberToBuffer(uint value, byte[] buffer, int offset)
        {
            return numberToBuffer((ulong)value, buffer, offset);
        }

        /// <summary>
        /// Returns the next free index, not a length; for -45 at offset 0 it writes '-', '4', '5'
        /// and returns 3.
        /// </summary>
        public static int numberToBuffer(long value, byte[] buffer, int offset)
        {
            if (value < 0)
            {
                value = -value;
                buffer[offset] = DASH;
                offset++;
            }
            return numberToBuffer((ulong)value, buffer, offset);
        }

        /// <summary>
        /// Digits come out least significant first. For 120 the loop writes '0','2','1' and the
        /// reverse turns that into "120". Zero needs its own branch because the loop would write
        /// nothing.
        /// </summary>
        public static int numberToBuffer(ulong value, byte[] buffer, int offset)
        {
            int index = offset;
            if (value == 0)
            {
                buffer[index++] = ZERO;
                return index;
            }
            while (value != 0)
            {
                ulong remainder = value % 10;
                buffer[index++] = (byte)(ZERO + remainder);
                value = value / 10;
            }

            // index - 1 is the last digit written, so only this number's digits are reversed, and
            // a leading dash written by the long overload stays in place.
            reverse(buffer, offset, index - 1);

            return index;
        }

        /// <summary>
        /// Swaps bytes inward from both ends; index and end are both inclusive.
        /// </summary>
        static void reverse(byte[] buffer, int index, int end)
        {
            for (; end > index; end--, index++)
            {
                byte t = buffer[end];
                buffer[end] = buffer[index];
                buffer[index] = t;
            }
        }

        // returns buffer length
        public static int floatToBuffer(float value, byte[] buffer, int decimals, int index)
        {
            // The sign is written first and the value made positive, so the rounding and
            // truncation below always work on a non-negative value.
            if (value < 0)
            {
                buffer[index] = DASH;
                index++;
                value = -value;
            }

            // because rounding of last decimal places is not so precise
            float add = 0.5f;
            for (int i = 0; i < decimals; ++i)
            {
                add /= 10;
            }
            // Adds half a unit of the last kept decimal so the truncations below round. With
            // decimals 2, 3.456 becomes 3.461 and prints "3.46".
            value += add;

            index = numberToBuffer((int)value, buffer, index);
            buffer[index++] = (byte)'.';

            // Keeps only the fractional part, for example 0.461 from 3.461.
            value -= (int)value;

            // could use Math.pow(10, decimals) 
            int m = 1;
            for (int i = 0; i < decimals; ++i)
            {
                m *= 10;
            }

            // Scales the fraction to a whole number of decimals, for example 0.461 * 100 gives 46.
            m = (int)(m * value);

            // Pads the fraction with leading zeros so that small values keep their place. 3.05
            // rounds to about 3.055, m becomes 5, one '0' is written, and the output is "3.05".
            index = fillZeros(m, buffer, index, decimals);
            index = numberToBuffer(m, buffer, index);

            return index;
        }

        /// <summary>
        /// Same steps as floatToBuffer, but in double and long. The leading zeros of the fraction
        /// are written inline rather than through fillZeros.
        /// </summary>
        public static int doubleToBuffer(double value, byte[] buffer, int decimals, int index)
        {
            if (value < 0)
            {
                buffer[index] = DASH;
                index++;
                value = -value;
            }

            // because rounding of last decimal places is not so precise
            double add = 0.5;
            for (int i = 0; i < decimals; ++i)
            {
                add /= 10;
            }
            value += add;

            index = numberToBuffer((long)value, buffer, index);
            buffer[index++] = (byte)'.';

            value -= (long)value;

            // could use Math.pow(10, decimals) 
            long m = 1;
            for (int i = 0; i < decimals; ++i)
            {
                m *= 10;
            }

            m = (long)(m * value);

            // Writes one '0' for each power of ten from 10 up to 10^(decimals-1) that m is below.
            // With decimals 3 and m 7, two zeros give "007".
            long limit = 1;
            for (int i = 1; i < decimals; ++i)
            {
                limit *= 10;
                if (m < limit)
                {
                    buffer[index++] = ZERO;
                }
            }

            return numberToBuffer(m, buffer, index);
        }

        /// <summary>
        /// Always writes from index 0, giving "yyyy-MM-dd HH:mm:ss.fff". That is 23 bytes, and the
        /// return value is that length.
        /// </summary>
        public static int datetimeToBuffer(DateTime time, byte[] buffer) //  "{" + Year + "-" + Month + "-" + Day + " " + Hour + ":" + Minute + ":" + Second + "." + Millisecond + "}";
        {
            int offset = 0;
            offset = dateToBuffer(time, buffer, offset);
            buffer[offset++] = SPACE;
            offset = timeToBuffer(time, buffer, offset, true);
            return offset;
        }

        /// <summary>
        /// Year is padded to 4 digits and month and day to 2, for example "2024-03-07".
        /// </summary>
        public static int dateToBuffer(DateTime time, byte[] buffer, int offset) // "{" + Year + "-" + Month + "-" + Day + "}"
        {
            offset = fillZeros(time.Year, buffer, offset, 4);
            offset = numberToBuffer(time.Year, buffer, offset);
            buffer[offset++] = DASH;

            offset = fillZeros(time.Month, buffer, offset, 2);
            offset = numberToBuffer(time.Month, buffer, offset);
            buffer[offset++] = DASH;

            offset = fillZeros(time.Day, buffer, offset, 2);
            offset = numberToBuffer(time.Day, buffer, offset);

            return offset;
        }

        /// <summary>
        /// Hour, minute and second are padded to 2 digits, with "." and 3-digit milliseconds
        /// appended only when millis is true.
        /// </summary>
        public static int timeToBuffer(DateTime time, byte[] buffer, int offset, bool millis) // "{" + Hour + ":" + Minute + ":" + Second + "." + Millisecond + "}";
        {
            offset = fillZeros(time.Hour, buffer, offset, 2);
            offset = numberToBuffer(time.Hour, buffer, offset);
            buffer[offset++] = COLON;

            offset = fillZeros(time.Minute, buffer, offset, 2);
            offset = numberToBuffer(time.Minute, buffer, offset);
            buffer[offset++] = COLON;

            offset = fillZeros(time.Second, buffer, offset, 2);
            offset = numberToBuffer(time.Second, buffer, offset);

            if (millis)
            {
                buffer[offset++] = (byte)'.';

                offset = fillZeros(time.Millisecond, buffer, offset, 3);
                offset = numberToBuffer(time.Millisecond, buffer, offset);
            }

            return offset;
        }

        /// <summary>
        /// Writes zeros into byte buffer depends on zero count and current value.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="zeroCount"></param>
        /// <returns></returns>
        public static int fillZeros(int value, byte[] buffer, int offset, int zeroCount)
        {
            // Writes one '0' for each threshold 10, 100, ... 10^(zeroCount-1) that value is below,
            // so the number written next fills zeroCount digits. For value 7 and zeroCount 3 it
            // writes two zeros. For value 0 it writes zeroCount-1 zeros, and numberToBuffer adds
            // the last one. A zeroCount of 1 or less writes nothing.
            int i = 10;
            while (zeroCount - 1 > 0)
            {
                if (value < i)
                {
                    buffer[offset++] = ZERO;
                }
                zeroCount--;
                i *= 10;
            }
            return offset;
        }
    }
}
