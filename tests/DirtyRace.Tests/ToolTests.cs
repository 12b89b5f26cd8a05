/*
 * Tests for three helpers. A MinHeap must still pop in key order after an item is removed, a
 * TimeLapComparer sorts lap indices by a shared list of times, and a VTimer ticks as
 * PlayerLoop.Frame advances time.
 */
using System.Collections.Generic;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

public class ToolTests
{
    /// <summary>
    /// Orders items by key alone. The cast means an Item can only be compared with other Items.
    /// </summary>
    class Item : System.IComparable
    {
        public int key;
        public int CompareTo(object other) => key.CompareTo(((Item)other).key);
    }

    [Fact]
    public void MinHeapPopsSmallestFirst()
    {
        var heap = new MinHeap<Item>();
        var removed = new Item { key = 1 };
        foreach (var k in new[] { 5, 3, 8 }) heap.Add(new Item { key = k });
        heap.Add(removed);
        // The removed item has the smallest key, so the pops show whether Remove really took it
        // out.
        heap.Remove(removed);

        var order = new List<int>();
        while (heap.Count > 0) order.Add(heap.Pop().key);
        Assert.Equal(new[] { 3, 5, 8 }, order);
    }

    [Fact]
    public void MinHeapStillPopsSmallestFirstAfterRemovingTheTop()
    {
        var heap = new MinHeap<Item>();
        var top = new Item { key = 1 };
        heap.Add(top);
        foreach (var k in new[] { 4, 2, 5, 6, 3, 7 }) heap.Add(new Item { key = k });
        heap.Remove(top);

        var order = new List<int>();
        while (heap.Count > 0) order.Add(heap.Pop().key);
        Assert.Equal(new[] { 2, 3, 4, 5, 6, 7 }, order);
    }

    [Fact]
    public void LapIndicesSortByLapTime()
    {
        var times = new List<float> { 62.5f, 58.25f, 60f };
        var laps = new List<int> { 0, 1, 2 };
        // Indices sort by their time: 58.25 (lap 1) < 60 (lap 2) < 62.5 (lap 0), giving 1, 2, 0.
        laps.Sort(new TimeLapComparer(ref times));
        Assert.Equal(new[] { 1, 2, 0 }, laps);
    }

    [Fact]
    public void TimerTicksOncePerInterval()
    {
        var timer = new VTimer(5);
        PlayerLoop.Frame(0.05f);
        Assert.False(timer.Tick());
        // After 0.11 s in all, one tick is due and it is used up: a second Tick in the same frame
        // returns false.
        PlayerLoop.Frame(0.06f);
        Assert.True(timer.Tick());
        Assert.False(timer.Tick());
    }
}
