/*
 * A node subtype that only adds a name field; TextureOutputNode derives from it.
 */
using UnityEngine;

namespace JALVIVIK.MaterialGraph
{
    public class OutputNode : Node
    {
        public string nodeName;
    }
}
