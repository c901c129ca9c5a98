/// <summary>
/// Fixed-size ring queue that overwrites its oldest item when full. head is the next write slot and
/// tail the oldest item, and both wrap modulo Capacity. With capacity 3, enqueuing A, B, C, D
/// stores D over A and moves tail on, so Count stays 3 and Dequeue returns B. The indexer counts
/// from tail, so index 0 is always the oldest item still held.
/// </summary>
public class CircularBuffer<T> {
    private readonly T[] buffer;
    private int head;
    private int tail;

    public int Count { get; private set; }
    public int Capacity => this.buffer.Length;

    public CircularBuffer(int size) {
        if (size <= 0) throw new System.ArgumentOutOfRangeException(nameof(size));
        this.buffer = new T[size];
    }

    public void Enqueue(T item) {
        this.buffer[this.head] = item;
        this.head = (this.head + 1) % this.Capacity;
        if (this.Count == this.Capacity) {
            this.tail = (this.tail + 1) % this.Capacity;
        } else {
            this.Count++;
        }
    }

    public T Dequeue() {
        if (this.Count == 0) {
            throw new System.InvalidOperationException("Buffer is empty");
        }
        T item = this.buffer[this.tail];
        this.tail = (this.tail + 1) % this.Capacity;
        this.Count--;
        return item;
    }

    public T this[int index] {
        get {
            if ((uint)index >= (uint)this.Count) {
                throw new System.ArgumentOutOfRangeException("index");
            }

            if (Capacity == 0 || this.buffer == null) {
                throw new System.InvalidOperationException();
            }

            return this.buffer[((uint)this.tail + (uint)index) % (uint)this.Capacity];
        }
    }
}
