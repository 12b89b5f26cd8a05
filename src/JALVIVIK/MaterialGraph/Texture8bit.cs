/*
 * Graph input node that copies a single-channel Texture2D into an 8-bit buffer. Set always keeps
 * the texture but fetches its raw bytes only when the texture is square at the graph's size and in
 * Alpha8 or R8 format, both one byte per pixel. Process copies size² bytes and does nothing while
 * no data is cached.
 */
using UnityEngine;

namespace JALVIVIK.MaterialGraph
{
    public class Texture8bitNode : InputNode
    {
        public Texture2D input;

        [Output]
        public Texture8 texture;

        TextureFormat format;

        byte[] textureData;

        public override void Init(Graph parent = null)
        {
            base.Init(parent);

            if (graph != null)
            {
                if (texture == null)
                    texture = new Texture8(graph.textureSize);

                if (input != null)
                    Set(input);
            }
        }

        public void Set(Texture2D newTexture)
        {
            if (newTexture == null)
                return;

            input = newTexture;

            if (input.width != graph.textureSize ||
                input.height != graph.textureSize)
            {
                return;
            }

            format = input.format;

            // Other formats store a different number of bytes per pixel than the one-to-one copy
            // in Process assumes.
            if (format != TextureFormat.Alpha8 && format != TextureFormat.R8)
            {
                return;
            }

            textureData = input.GetRawTextureData();

        }

        public override void Process()
        {
            if (textureData == null)
                return;

            System.Buffer.BlockCopy(textureData, 0, texture.bytes, 0, graph.textureSize * graph.textureSize);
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
