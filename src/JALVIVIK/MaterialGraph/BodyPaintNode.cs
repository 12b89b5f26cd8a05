/*
 * Colours a texture from two input colours, using an 8-bit stripe mask as the weight for each
 * pixel: 0 gives the main colour, 255 the stripe colour, and values in between a linear mix.
 * Colours are packed with R in the low byte, then G, then B, and alpha forced to 0xff. Process
 * returns early when the output has no pixel array.
 */
using UnityEngine;

namespace JALVIVIK.MaterialGraph
{
    public class BodyPaintNode : Node
    {
        [Input]
        public Color mainColor;
        [Input]
        public Color stripeColor;
        [Input]
        public Texture8 stripeMask;

        [Output]
        public Texture32 output;

        public override void Init(Graph parent = null)
        {
            base.Init(parent);

            if(graph != null && output == null){
                output = new Texture32(graph.textureSize);
            }
        }

        void ReadInputs(){
            ReadValue<Texture8>("stripeMask", out stripeMask);
            ReadValue<Color>("mainColor", out mainColor);
            ReadValue<Color>("stripeColor", out stripeColor);
        }

        public override void Process()
        {
            ReadInputs();

            if(output.pixels == null){
                return;
            }

            byte mainR = ((Color32)mainColor).r;
            byte mainG = ((Color32)mainColor).g;
            byte mainB = ((Color32)mainColor).b;
            byte stripeR = ((Color32)stripeColor).r;
            byte stripeG = ((Color32)stripeColor).g;
            byte stripeB = ((Color32)stripeColor).b;

            uint mainColor32bit = 0xff000000 | mainR | (uint) ( mainG << 8 ) | (uint) ( mainB << 16 );
            uint stripeColor32bit = 0xff000000 | stripeR | (uint) ( stripeG << 8 ) | (uint) ( stripeB << 16 );


            for (int i = 0; i < graph.textureSize*graph.textureSize; i++)
            {
                byte stripeValue = stripeMask.bytes[i];

                // Both ends are written directly because the blend below divides by 256 through a
                // shift, so a weight of 255 would stop just short of the stripe colour.
                if(stripeValue == 0){
                    output.pixels[i] = mainColor32bit;
                    continue;
                }
                if(stripeValue == 255){
                    output.pixels[i] = stripeColor32bit;
                    continue;
                }

                //lerp 
                uint backbg = mainColor32bit & 0x00ff00ff;
                uint backg = mainColor32bit & 0x0000ff00;
                // R and B are blended together inside the 0x00ff00ff lanes, and G is blended on
                // its own. The difference can wrap below zero, and the final masks keep only the
                // channel bits. Example: R going from 200 to 100 at weight 128 gives 150.
                backbg += (((stripeColor32bit & 0x00ff00ff) - backbg) * stripeValue) >> 8;
                backg += (((stripeColor32bit & 0x0000ff00) - backg) * stripeValue) >> 8;

                output.pixels[i] = 0xff000000 | (backbg & 0x00ff00ff) | (backg & 0x0000ff00);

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
