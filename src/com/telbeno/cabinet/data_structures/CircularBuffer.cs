/*
 * A fixed-capacity ring buffer over an array. addItem writes at nextIndex and, once the buffer is
 * full, overwrites the oldest slot; removeItem drops the oldest item. front returns the newest
 * item and back returns the oldest. Both indices stay -1 until the first add and go back to -1 on
 * clear.
 */
using System;
using System.Collections.Generic;

namespace com.telbeno.cabinet.data_structures
{
    public class CircularBuffer<T>
    {
        T[] items;
        int itemAmount;
        int nextIndex = -1; //position to insert
        int beginIndex = -1; //position of the oldest item
        /// <summary>
        /// Left at true here, so addItem on a full buffer overwrites rather than returning false.
        /// </summary>
        bool allowOverride = true; //oldest elements will be erased if need be.

        //Index
        //Begin               NextIndex
        //0        1        2        3        4        5

        public CircularBuffer(int size)
        {
            // A size below 1 throws, so items.Length is at least 1 and the modulo steps never
            // divide by zero.
            if (size < 1)
                throw new Exception("Illegal size");

            items = new T[size];
        }

        public bool addItem(T item)
        {
            bool full = this.full();

            if (full && !allowOverride)
                return false;

            // While nextIndex is -1 (first add, or the first add after clear), the item goes into
            // slot 0 and both indices start at 0.
            if (nextIndex == -1)
                items[0] = item;
            else
                items[nextIndex] = item;

            if (nextIndex == -1)
                beginIndex = nextIndex = 0;


            // Example with size 3: adding a, b and c leaves nextIndex at 0 and itemAmount at 3.
            // Adding d overwrites slot 0, nextIndex becomes 1 and beginIndex follows to 1, so the
            // buffer reads b, c, d.
            nextIndex = (nextIndex + 1) % items.Length;

            if (full)
                beginIndex = nextIndex;
            else
                itemAmount++;

            return true;
        }

        public bool removeItem()
        {
            if (empty())
                return false;

            // Steps past the oldest item without clearing its slot; the newest item stays at
            // nextIndex - 1.
            beginIndex = (beginIndex + 1) % items.Length;
            itemAmount--;
            return true;
        }

        public T front()
        {
            if (empty())
                throw new Exception("Empty circular buffer");

            int index;

            // The newest item sits just before nextIndex, wrapping to the last slot when nextIndex
            // is 0.
            if (nextIndex == 0)
                index = items.Length - 1;
            else
                index = nextIndex - 1;

            return items[index];
        }

        public T getFrontOr(T defaultVal)
        {
            if (empty())
                return defaultVal;

            return front();
        }

        public T back()
        {
            if (empty())
                throw new Exception("Empty circular buffer");

            return items[beginIndex];
        }

        public T getBackOr(T defaultVal)
        {
            if (empty())
                return defaultVal;

            return back();
        }

        public bool full()
        {
            return (itemAmount == items.Length);
        }

        public bool empty()
        {
            return (itemAmount == 0);
        }

        /// <summary>
        /// The items from the oldest to the newest.
        /// </summary>
        public List<T> getItems()
        {
            var result = new List<T>(itemAmount);
            for (int i = 0; i < itemAmount; i++)
                result.Add(items[(beginIndex + i) % items.Length]);
            return result;
        }

        public void clear()
        {
            itemAmount = 0;
            nextIndex = beginIndex = -1;
        }
    }
}
