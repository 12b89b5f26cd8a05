/*
 * Fills a Unity RGBA32 texture with one solid colour, rebuilt on every Process call. Init creates
 * the texture once at the graph's size. Process packs the colour, repeats it across a uint array,
 * copies that array to bytes and uploads it. Destroy releases the Unity object.
 */
using System;
using UnityEngine;

namespace JALVIVIK.MaterialGraph {
    public class ColorToTextureNode : Node
    {
        [Input]
        public Color color;

        [Output]
        public Texture2D texture;

        public override void Init(Graph parent = null)
        {
            base.Init(parent);

            if(graph != null && texture == null){
                texture = new Texture2D(graph.textureSize,graph.textureSize,
                TextureFormat.RGBA32,false);
            }
        }

        void ReadInputs(){
            ReadValue<Color>("color", out color);
        }

        public override void Process()
        {
            ReadInputs();

            byte r = ((Color32)color).r;
            byte g = ((Color32)color).g;
            byte b = ((Color32)color).b;
            // Packs R, G and B from the low byte upward with opaque alpha. On little-endian
            // hardware this lays out in memory as the R, G, B, A byte order that RGBA32 expects.
            uint baseColor = 0xff000000 | r | (uint) ( g << 8 ) | (uint) ( b << 16 );

            uint[] colorArray = new uint[graph.textureSize*graph.textureSize];
            for(int i = 0; i < graph.textureSize*graph.textureSize; i++){
                colorArray[i] = baseColor;
            }

            byte[] imgRaw = new byte[graph.textureSize*graph.textureSize*4];
            Buffer.BlockCopy(colorArray,0,imgRaw,0,graph.textureSize*graph.textureSize*4);

            texture.LoadRawTextureData(imgRaw);
            texture.Apply();
        }

        public override void Destroy()
        {
            if(texture != null){
                UnityEngine.Object.Destroy(texture);
                texture = null;
            }
        }
    }
}
