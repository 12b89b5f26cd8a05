using UnityEngine;

namespace JALVIVIK.MaterialGraph
{
    // A level set from outside (Graph.SetFloat), read by the nodes connected to it (AdjustMaskNode.level)
    public class UniformFloatNode : InputNode
    {
        /// <summary>
        /// The [Output] mark lets other nodes' [Input] fields connect to this value.
        /// </summary>
        [Output]
        public float value;
    }

    // A number set from outside (Graph.SetInt), read by the nodes connected to it (StripeMixerNode.flags)
    public class UniformIntNode : InputNode
    {
        [Output]
        public int value;
    }

    // A stripe's run-length mask set from outside (Graph.SetStripe), read by StripeMixerNode.stripe1..8
    public class StripeNode : InputNode
    {
        [Output]
        public TextAsset stripe;
    }
}
