using System;

namespace JALVIVIK.MaterialGraph
{
    // Marks a node field that takes its value from a connection to another node's output
    [AttributeUsage(AttributeTargets.Field)]
    public class InputAttribute : Attribute
    {
    }
}
