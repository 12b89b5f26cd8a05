/*
 * Builds a 32-bit texture from separate 8-bit channel textures, one output pixel per input byte,
 * in a buffer that Init allocates once at the graph's texture size.
 */
using UnityEngine;

namespace JALVIVIK.MaterialGraph{
public class CombineChannels : Node
{
    [Input]
    public Texture8 red;
    [Input]
    public Texture8 green;
    [Input]
    public Texture8 blue;
    [Input]
    public Texture8 alpha;

    [Output]
    public Texture32 output;

    public override void Init(Graph parent = null)
    {
        base.Init(parent);

        if(graph != null && output == null)
            output = new Texture32(graph.textureSize);
    }

    void ReadInputs(){
        ReadValue<Texture8>("red", out red);
        ReadValue<Texture8>("alpha", out alpha);
    }

    public override void Process()
    {
        ReadInputs();

        for (int i = 0; i < graph.textureSize*graph.textureSize; i++)
        {
            uint A = alpha.bytes[i];
            uint R = red.bytes[i];

            // Alpha goes to the top byte and red to the lowest, matching the R-low packing the
            // other nodes use; the G and B bytes are left at zero.
            output.pixels[i] = (A << 24 | R);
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
