/*
 * A binary min-heap stored in a List with 1-based indexing. Slot 0 holds a default(T) placeholder,
 * so Count is the list size minus one and node i has children 2i and 2i+1. Add appends and sifts
 * the new item up. Pop moves the last item to the root and sifts it down. Remove deletes any
 * matching item and then repairs the whole list with Heapify. Clear restores the placeholder, and
 * the constructor depends on that.
 */
using System.Collections.Generic;

public class MinHeap<T> where T : System.IComparable, new()
{
    private List<T> heap;

    /// <summary>
    /// With an empty heap, slot 1 does not exist, so this throws ArgumentOutOfRangeException.
    /// </summary>
    public T GetMin => heap[1];
    public int Count => heap.Count - 1;

    public MinHeap()
    {
        this.heap = new List<T>();
        Clear();
    }

    public void Clear()
    {
        heap.Clear();
        // The placeholder keeps the root at index 1, so a node's parent is i >> 1.
        heap.Add(default(T));
    }

    public void Add(T element)
    {
        heap.Add(element);
        RecalcAdded();
    }

    public void Remove(T element)
    {
        // The search starts at 1 to skip the placeholder and matches with Equals. Only the first
        // match is removed, and a missing element is ignored.
        int index = heap.IndexOf(element, 1);
        if (index != -1)
        {
            // RemoveAt shifts every later item down one slot, which breaks parent and child pairs,
            // so the whole list needs repair.
            heap.RemoveAt(index);
            Heapify();
        }
    }

    public T Pop()
    {
        if (Count > 0)
        {
            // For example, [_,1,3,2] becomes [_,3,2], then [_,2,3,2] after the last item is
            // inserted at 1, then [_,2,3]. With one item, [_,5] becomes [_], the placeholder is
            // copied into slot 1, and removing the last slot leaves [_] again.
            T value = heap[1];
            heap.RemoveAt(1);
            heap.Insert(1, heap[heap.Count - 1]);
            heap.RemoveAt(heap.Count - 1);

            RecalcPopped(1);
            return value;
        }
        // Popping an empty heap returns default(T) and does not throw.
        return default(T);
    }

    private void Heapify()
    {
        // Walks each node from last to index 2 and compares it with its parent i >> 1. A larger
        // parent is swapped down and then sifted down from its new position.
        for (int i = heap.Count - 1; i > 1; i--)
        {
            int index = i >> 1;
            index = index >= 0 ? index : 0;
            if (heap[index].CompareTo(heap[i]) > 0)
            {
                Swap(index, i);
                RecalcPopped(i);
            }
        }
    }
    
    /// <summary>
    /// Sift-down: while the node is larger than a child, it swaps with the smaller child. When both
    /// children are equal, it takes the right one.
    /// </summary>
    private void RecalcPopped(int index = 1)
    {
        bool flag = true;

        while (flag)
        {
            flag = false;

            int indexLeft = index << 1;
            int indexRight = indexLeft + 1;
            // Both children exist. The else branch covers a node whose only child is the last
            // item.
            if (indexRight <= heap.Count - 1)
            {
                T value = heap[index];
                T left = heap[indexLeft];
                T right = heap[indexRight];

                if (value.CompareTo(left) > 0 || value.CompareTo(right) > 0)
                {
                    flag = true;

                    if (left.CompareTo(right) < 0)
                    {
                        Swap(index, indexLeft);
                        index = indexLeft;
                    }
                    else
                    {
                        Swap(index, indexRight);
                        index = indexRight;
                    }

                    continue;
                }
            }
            else if (indexLeft <= heap.Count - 1)
            {
                T value = heap[index];
                T left = heap[indexLeft];

                if (value.CompareTo(left) > 0)
                {
                    flag = true;
                    Swap(index, indexLeft);
                    index = indexLeft;

                    continue;
                }
            }
        }
    }

    private void RecalcAdded(int idx = -1)
    {
        // The default of -1 starts from the item just appended.
        int i = idx == -1 ? heap.Count - 1 : idx;
        while (i > 1)
        {
            int parentIdx = i >> 1;
            // Equal keys stop the climb. For example, adding 1 to [_,2,4] gives index 3 with
            // parent 1, and since 1 < 2 they swap, giving [_,1,4,2].
            if (heap[i].CompareTo(heap[parentIdx]) >= 0)
                break;

            Swap(i, parentIdx);
            i = parentIdx;
        }
    }

    private void Swap(int index1, int index2)
    {
        T temp = heap[index1];
        heap[index1] = heap[index2];
        heap[index2] = temp;
    }
}
