using System;

namespace JALVIVIK.MaterialGraph
{
    // Marks a node field that other nodes can connect their inputs to
    [AttributeUsage(AttributeTargets.Field)]
    public class OutputAttribute : Attribute
    {
    }
}
