/*
 * Remaps every byte of an 8-bit mask through a 256-entry curve. Each entry is (value/255 ×
 * level)³, clamped to 0..1 and scaled back to 0..255. Init allocates the output buffer once at the
 * graph's texture size, and Process pulls both inputs from the connected nodes before it rebuilds
 * the table.
 */
using UnityEngine;

namespace JALVIVIK.MaterialGraph {
    public class AdjustMaskNode : Node
    {
        [Input]
        public Texture8 mask;
        [Input]
        public float level = 0;

        [Output]
        public Texture8 output;

        private byte[] lookup = new byte[256];

        public override void Init(Graph parent = null)
        {
            base.Init(parent);
            if(graph != null && output == null){
                output = new Texture8(graph.textureSize);
            }
        }

        private void ReadInputs(){
            ReadValue<Texture8>("mask", out mask);
            ReadValue<float>("level", out level);
        }

        public override void Process()
        {
            ReadInputs();

            byte[] maskBytes = mask.bytes;
            int pixelCount;
            // The table is rebuilt on each call because level can change between runs. With level
            // 2, input 128 gives (1.004)³, which clamps to 1 and is stored as 255; with level 0,
            // every value becomes 0.
            for (int i = 0; i < 256; i++)
            {
                float val = i / 255.0f;
                lookup[i] = (byte)((Mathf.Clamp01(Mathf.Pow(val * level, 3.0f))) * 255);
            }

            pixelCount = graph.textureSize * graph.textureSize;
            for (int i = 0; i < pixelCount; i++)
            {
                output.bytes[i] = lookup[maskBytes[i]];
            }
        }

        public override void Destroy()
        {
            if(output != null){
                output.Destroy();
                output = null;
            }
            lookup = null;
        }
    }    
}
