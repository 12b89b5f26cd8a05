/*
 * Blends a foreground texture over a background pixel by pixel, weighted by an 8-bit mask. A mask
 * value of 0 keeps the background pixel, 255 keeps the foreground pixel, and other values give a
 * linear mix of the colour channels. Init allocates the output once at the graph's size.
 */
using UnityEngine;

namespace JALVIVIK.MaterialGraph{
public class CopyBlendNode : Node
{
    [Input]
    public Texture32 background;
    [Input]
    public Texture32 foreground;
    
    [Input]
    public Texture8 mask;

    [Output]
    public Texture32 output;

    public override void Init(Graph parent = null)
    {
        base.Init(parent);

        if(graph != null && output == null)
            output = new Texture32(graph.textureSize);

    }

    void ReadInputs(){
        ReadValue<Texture32>("background" , out background);
        ReadValue<Texture32>("foreground", out foreground);
        ReadValue<Texture8>("mask", out mask);
    }

    public override void Process()
    {
        ReadInputs();

        uint[] backgroundPixels = background.pixels;
        uint[] foregroundPixels = foreground.pixels;

        int pixelCount = graph.textureSize*graph.textureSize;

        for (int i = 0; i < pixelCount; i++)
        {
            byte stripeValue = mask.bytes[i];
            uint pixelValueA = backgroundPixels[i];

            // The foreground pixel is read only when the mask is not 0, and both extremes copy the
            // pixel whole, alpha included.
            if(stripeValue == 0){
                output.pixels[i] = pixelValueA;
                continue;
            }

            uint pixelValueB = foregroundPixels[i];
            if(stripeValue == 255){
                output.pixels[i] = pixelValueB;
                continue;
            }			

            // Mixed pixels blend R and B together in the 0x00ff00ff lanes and G on its own, shift
            // right by 8 (dividing by 256), and force alpha to 0xff.
            uint rb = pixelValueA & 0x00ff00ff;
            uint g = pixelValueA & 0x0000ff00;
            rb += (((pixelValueB & 0x00ff00ff) - rb) * stripeValue) >> 8;
            g += (((pixelValueB & 0x0000ff00) - g) * stripeValue) >> 8;
            output.pixels[i] = 0xff000000 | (rb & 0x00ff00ff) | (g & 0x0000ff00);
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
