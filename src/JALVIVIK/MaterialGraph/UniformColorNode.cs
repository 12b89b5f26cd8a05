/*
 * Fills an output buffer with one constant value. UniformColorNode packs a colour into 32-bit
 * R-low form with opaque alpha, and UniformGrayscaleNode repeats a single byte. Both set the first
 * element, then double the filled prefix with Array.Copy until over half is filled, and finish
 * with one copy of the remainder. A 256×256 buffer therefore takes 17 copies.
 */
using System;
using UnityEngine;

namespace JALVIVIK.MaterialGraph
{
    public class UniformColorNode : InputNode
    {
        public Color color;

        [Output]
        public Texture32 texture;

        public override void Init(Graph parent = null)
        {
            base.Init(parent);

            if (parent != null)
            {
                if (texture == null)
                    texture = new Texture32(graph.textureSize);
            }
        }

        public override void Process()
        {
            byte r = ((Color32)color).r;
            byte g = ((Color32)color).g;
            byte b = ((Color32)color).b;

            uint[] baseArray = new uint[] { 0xff000000 | r | (uint)g << 8 | (uint)b << 16 };

            Array.Copy(baseArray, texture.pixels, baseArray.Length);

            // Example with 16 pixels: half is 8, the loop copies 1, 2 and then 4 elements to reach
            // 8, and the final copy fills the last 8.
            int currentCount = texture.pixels.Length / 2;
            int totalProcessed = baseArray.Length;

            while (totalProcessed < currentCount)
            {
                Array.Copy(texture.pixels, 0, texture.pixels, totalProcessed, totalProcessed);
                totalProcessed <<= 1;

            }

            // Copies whatever the doubling left unfilled, pixels.Length − totalProcessed elements
            // taken from index 0.
            Array.Copy(texture.pixels, 0, texture.pixels, totalProcessed,
                       texture.pixels.Length - totalProcessed);

        }

        public override void Destroy()
        {
            if (texture != null)
            {
                texture.Destroy();
                texture = null;
            }
        }

    }

    public class UniformGrayscaleNode : InputNode
    {
        /// <summary>
        /// Grey level from 0 to 255, repeated over every pixel.
        /// </summary>
        public byte color;

        [Output]
        public Texture8 texture;

        public override void Init(Graph parent = null)
        {
            base.Init(parent);

            if (graph != null && texture == null)
            {
                texture = new Texture8(graph.textureSize);
            }
        }

        public override void Process()
        {
            byte[] baseArray = new byte[] { color };

            Array.Copy(baseArray, texture.bytes, baseArray.Length);

            int currentCount = texture.bytes.Length / 2;
            int totalProcessed = baseArray.Length;

            while (totalProcessed < currentCount)
            {
                Array.Copy(texture.bytes, 0, texture.bytes, totalProcessed, totalProcessed);
                totalProcessed <<= 1;

            }

            Array.Copy(texture.bytes, 0, texture.bytes, totalProcessed,
                       texture.bytes.Length - totalProcessed);

            status = Status.COMPLETED;
        }

        public override void Destroy()
        {
            if (texture != null)
            {
                texture.Destroy();
                texture = null;
            }
        }
    }

}
