/*
 * Stores up to Size items in a circular array: Add overwrites the oldest slot once Count reaches
 * Size, enumeration runs from oldest to newest, and items can be peeked or popped from either end.
 * Clear only zeroes Count and leaves the stored values in place.
 */
using System.Collections;
using System.Collections.Generic;

namespace LazyData
{
    public class LazyBuffer<T> : IEnumerable<T>
    {
        private readonly T[] _buffer;

        public int Count { get; private set; }

        public int Size => _buffer.Length;

        public LazyBuffer(int size)
        {
            _buffer = new T[size];
        }

        private int head;

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Size && i < Count; i++)
            {
                // With Size 4, five adds write indexes 1, 2, 3, 0, 1, leaving head 1 and Count 4.
                // The start index is (1+1-4+4)%4 = 2, which holds the second add, the oldest one
                // kept.
                yield return _buffer[(head + 1 - Count + i + Size) % Size];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(T element)
        {
            head++;
            if (Count < Size)
            {
                Count++;
            }

            if (head >= Size)
            {
                head %= Size;
            }

            _buffer[head] = element;
        }

        public T Peek()
        {
            return Count == 0 ? default : _buffer[head];
        }

        public T PopOldest()
        {
            if (Count == 0)
            {
                return default;
            }

            Count--;
            // head stays put, so the oldest index is head minus the decremented Count: Count 4 and
            // head 1 give index 2.
            return _buffer[(head - Count + Size) % Size];
        }

        public T PopNewest()
        {
            if (Count == 0)
            {
                return default;
            }

            Count--;
            head = (head - 1 + Size) % Size;

            return _buffer[(head + 1) % Size];
        }

        public void Clear()
        {
            Count = 0;
        }
    }
}
