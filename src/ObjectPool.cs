/*
 * The non-generic ObjectPool only keeps clear actions; each ObjectPool<T> adds its stack's Clear
 * when constructed, so ReleaseAll empties every pool built so far, while objects handed out stay
 * untouched. Get pops a pooled item or makes a new T, then runs onGet; Release runs onRelease and
 * pushes the item back. Only the list of actions is locked, not the stacks.
 */
using System;
using System.Collections.Generic;

// Pools of reusable objects; ReleaseAll drops what every pool holds.
public class ObjectPool
{
    public static readonly ObjectPool Instance = new ObjectPool();
    private readonly List<Action> clears = new List<Action>();

    internal void Add(Action clear)
    {
        lock (clears)
        {
            clears.Add(clear);
        }
    }

    public void ReleaseAll()
    {
        lock (clears)
        {
            foreach (Action clear in clears)
            {
                clear();
            }
        }
    }
}

public class ObjectPool<T> where T : new()
{
    private readonly Stack<T> stack = new Stack<T>();
    private readonly Action<T> onGet;
    private readonly Action<T> onRelease;

    public ObjectPool(Action<T> onGet, Action<T> onRelease)
    {
        this.onGet = onGet;
        this.onRelease = onRelease;
        ObjectPool.Instance.Add(stack.Clear);
    }

    public T Get()
    {
        T item = stack.Count > 0 ? stack.Pop() : new T();
        onGet?.Invoke(item);
        return item;
    }

    public void Release(T item)
    {
        onRelease?.Invoke(item);
        stack.Push(item);
    }
}
