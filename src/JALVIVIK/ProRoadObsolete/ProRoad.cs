/*
 * Declares empty road types, plus SegmentControl, a position with an int type, and a comparer that
 * orders controls by position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.ProRoadObsolete
{
    [ExecuteInEditMode]
    [SelectionBase]
    public class ProRoadObsolete : MonoBehaviour
    {}

    public class Area
    {
    }

    [Serializable]
    public class Segments
    {
    }

    [Serializable]
    public class Segment
    {
    }

    [Serializable]
    public class SegmentControl
    {
        public float position;
        public int type;

        public SegmentControl(float position, int type)
        {
            this.position = position;
            this.type = type;
        }
    }

    class SegmentControlComparer : IComparer<SegmentControl>
    {
        public int Compare(SegmentControl a, SegmentControl b)
        {
            // The difference is scaled by 10000 and truncated toward zero, so positions closer
            // than 0.0001 compare equal; 0.25 against 0.2 gives about 500.
            return (int)((a.position - b.position) * 10000);
        }
    }
}
