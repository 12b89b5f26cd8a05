/*
 * Graph input node that copies a Unity Texture2D into a packed 32-bit buffer. Set caches the
 * source, its format and its raw bytes, and marks the node INVALID. Process then converts once and
 * sets COMPLETED, so later calls do nothing until Set runs again. Init allocates the output and
 * applies any texture already assigned.
 */
using UnityEngine;

namespace JALVIVIK.MaterialGraph
{
    public class Texture32bitNode : InputNode
    {

        public Texture2D input;

        [Output]
        public Texture32 texture;

        TextureFormat format;

        byte[] textureData;

        public override void Init(Graph parent = null)
        {
            base.Init(parent);

            if (graph != null)
            {
                if (texture == null)
                    texture = new Texture32(graph.textureSize);

                if (input != null)
                    Set(input);
            }
        }

        public void Set(Texture2D newTexture)
        {
            if (newTexture == null)
                return;

            input = newTexture;

            if (graph != null)
            {

                if (texture == null)
                    texture = new Texture32(graph.textureSize);
            }

            format = input.format;

            //reset staus to compute new values
            status = Status.INVALID;

            textureData = null;

            if (textureData == null || textureData.Length == 0)
                textureData = input.GetRawTextureData();
        }

        public override void Process()
        {
            if (input == null)
            {
                return;
            }

            if (status == Status.COMPLETED)
            {
                return;
            }

            // RGB24 has three bytes per pixel, so each pixel is widened to the R-low packed form
            // with opaque alpha. Two pixels are handled per step, and the bound i*3+5 < length
            // makes sure all six bytes exist.
            if (format == TextureFormat.RGB24)
            {
                byte r, g, b;
                for (int i = 0; i < graph.textureSize * graph.textureSize && i * 3 + 5 < textureData.Length; i += 2)
                {
                    r = textureData[i * 3];
                    g = textureData[i * 3 + 1];
                    b = textureData[i * 3 + 2];
                    texture.pixels[i] = 0xff000000 | (uint)r | (uint)g << 8 | (uint)b << 16;
                    r = textureData[i * 3 + 3];
                    g = textureData[i * 3 + 4];
                    b = textureData[i * 3 + 5];
                    texture.pixels[i + 1] = 0xff000000 | (uint)r | (uint)g << 8 | (uint)b << 16;
                }
            }
            else if (format == TextureFormat.RGBA32)
            {
                // RGBA32 bytes already match the packed layout, so they are copied directly,
                // capped at the smaller of the data length and size² × 4 bytes.
                System.Buffer.BlockCopy(textureData, 0, texture.pixels, 0,
                    Mathf.Min(textureData.Length, graph.textureSize * graph.textureSize * 4));
                status = Status.COMPLETED;
            }

            status = Status.COMPLETED;

        }

        public override void Destroy()
        {
            textureData = null;
            if (texture != null)
            {
                texture.Destroy();
                texture = null;
            }
        }
    }

}
