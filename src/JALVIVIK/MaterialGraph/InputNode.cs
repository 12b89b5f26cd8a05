using UnityEngine;

namespace JALVIVIK.MaterialGraph
{
    // A node with no inputs of its own: its values are set from outside the graph (Graph.SetColor, SetTexture, ...)
    public class InputNode : Node
    {
    }
}
