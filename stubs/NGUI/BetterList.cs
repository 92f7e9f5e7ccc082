// Stand-in for NGUI: BetterList<T>, a list over a growing buffer whose first size items are in use
// (size and the indexer are read directly). A unique list adds an item only once.
using System;

public class BetterList<T>
{
    public T[] buffer;
    public int size;
    readonly bool mUnique;

    public BetterList() : this(false, 0) { }

    public BetterList(bool unique, int capacity)
    {
        mUnique = unique;
        buffer = new T[capacity];
    }

    public T this[int i] { get { return buffer[i]; } set { buffer[i] = value; } }

    public bool Contains(T item)
    {
        return Array.IndexOf(buffer, item, 0, size) >= 0;
    }

    public void Add(T item)
    {
        if (mUnique && Contains(item)) return;
        if (size == buffer.Length) Array.Resize(ref buffer, Math.Max(8, size * 2));
        buffer[size++] = item;
    }

    public bool Remove(T item)
    {
        int i = Array.IndexOf(buffer, item, 0, size);
        if (i < 0) return false;
        Array.Copy(buffer, i + 1, buffer, i, --size - i);
        buffer[size] = default(T);
        return true;
    }
}
