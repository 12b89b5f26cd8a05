/*
 * Turns an 8-bit height map into a packed normal map, using central differences of each pixel's
 * left/right and up/down neighbours scaled by strength. Red holds the X slope, green holds the Y
 * slope, and blue and alpha are fixed at 0xff.
 */
using UnityEngine;

namespace JALVIVIK.MaterialGraph{
public class Grayscale2NormalNode : Node
{
    [Input]
    public Texture8 texture;

    public float strength = 0.5f;

    [Output]
    public Texture32 output;

    public override void Init(Graph parent = null)
    {
        base.Init(parent);

        if(graph != null && output == null)
            output = new Texture32(graph.textureSize);

    }

    public override void Process()
    {
        ReadValue<Texture8>("texture", out texture);

        int size = graph.textureSize;
        // Dividing by 255/strength is the same as multiplying by strength/255. At the default of
        // 0.5, a sample of 255 becomes 0.5, and equal neighbours give 0.5, which is stored as 127.
        float strengthToDivide = 255.0f / strength;

            // The outer rows and columns lack a neighbour on one side, so they are skipped and
            // keep their previous value.
            for (int y = 1; y < size - 1; y++)
            {
                for (int x = 1; x < size - 1; x++)
                {
                    int c = size * y + x;

                    float sx0 = texture.bytes[c - 1] / strengthToDivide;
                    float sx1 = texture.bytes[c + 1] / strengthToDivide;
                    float sy0 = texture.bytes[c - size] / strengthToDivide;
                    float sy1 = texture.bytes[c + size] / strengthToDivide;
                    float normalX = ((sx0 - sx1) + 1) * 0.5f;
                    float normalY = ((sy0 - sy1) + 1) * 0.5f;

                    // Combine to texture
                    output.pixels[c] = (byte)(normalX * 255)
                    | (uint)((byte)(normalY * 255)) << 8
                    | 0xff0000
                    | 0xff000000;
                }
            }
    }

    public override void Destroy()
    {
        if(output != null){
            output.Destroy();
            output = null;
        }
    }
}

}
