using System;

namespace JALVIVIK.MaterialGraph
{
    // Marks the input of an output node whose result the graph hands out (by the output node's name)
    [AttributeUsage(AttributeTargets.Field)]
    public class GraphOutputAttribute : Attribute
    {
    }
}
