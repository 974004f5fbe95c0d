/*
 * A stack that stores items in up to ten arrays ("chunks") of at most 500,000,000 items each, so
 * it can hold more items than a single array allows. The position point keeps the next free slot:
 * X is the index inside the current chunk and Y is the chunk number. Each chunk starts empty and
 * grows by doubling until it reaches ChunkSize. When a chunk fills, the stack moves on to the next
 * one.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;

public class ChunkedStack<T>
{
    /// <summary>
    /// A zero-length array shared by every instance. Push always replaces it before writing, so
    /// nothing is ever stored in it.
    /// </summary>
    private static T[] emptyChunk = new T[0];
    private const int ChunkSize = 500000000;
    private const int MaxChunks = 10;
    private T[][] chunks = new T[MaxChunks][];
    private Point position = new Point(0, 0);

    public ChunkedStack()
    {
        this.chunks[0] = emptyChunk;
    }

    public T Pop()
    {
        // Point.IsEmpty is true only when X and Y are both zero, which means the stack holds no
        // items.
        if (this.position.IsEmpty)
        {
            throw new Exception();
        }
        this.position.X--;
        if (this.position.X < 0)
        {
            // The stack has stepped back past the start of a chunk, so it moves to the last slot
            // of the previous chunk, which must have been full.
            this.position.X = 499999999;
            this.position.Y--;
        }
        if ((this.position.Y < 0) || (this.position.Y >= MaxChunks))
        {
            throw new Exception();
        }
        T local = this.chunks[this.position.Y][this.position.X];
        // The slot is reset to its default value so the array no longer holds the popped item. The
        // chunk keeps its size.
        this.chunks[this.position.Y][this.position.X] = default(T);
        return local;
    }

    public void Push(T item)
    {
        if (this.position.X == this.chunks[this.position.Y].Length)
        {
            int num = 2 * this.chunks[this.position.Y].Length;
            if (num > ChunkSize)
            {
                num = ChunkSize;
            }
            // A chunk that is still the shared empty array starts with 8 slots. After that it
            // doubles: 8, 16, 32 and so on, never going past ChunkSize.
            T[] localArray = new T[(this.chunks[this.position.Y].Length == 0) ? 8 : num];
            Array.Copy(this.chunks[this.position.Y], 0, localArray, 0, this.position.X);
            this.chunks[this.position.Y] = localArray;
        }
        this.chunks[this.position.Y][this.position.X] = item;
        this.position.X++;
        // Once the chunk reaches ChunkSize, the stack moves to the next chunk, which starts empty.
        if (this.position.X >= ChunkSize)
        {
            this.position.X = 0;
            this.position.Y++;
            this.chunks[this.position.Y] = emptyChunk;
        }
    }

    /// <summary>
    /// Total items across all chunks, held in a long.
    /// </summary>
    public long Count => 
        (((long)this.position.Y * ChunkSize) + this.position.X);
}
