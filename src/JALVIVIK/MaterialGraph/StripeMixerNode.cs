/*
 * Builds an 8-bit mask by summing up to eight run-length-encoded stripe layers, selected by the
 * bits of flags, into a 16-bit accumulator and clamping each pixel to 255. Init reads the eight
 * TextAsset inputs once and caches their bytes, while Process re-reads only flags. A stripe
 * connection changed after Init is therefore not seen until Init runs again.
 */
using UnityEngine;

namespace JALVIVIK.MaterialGraph
{
    public class StripeMixerNode : Node
    {

        /// <summary>
        /// Bit 0 selects stripe1, and so on up to bit 7 for stripe8; higher bits are ignored.
        /// </summary>
        [Input]
        public int flags;
        [Input]
        public TextAsset stripe1;
        [Input]
        public TextAsset stripe2;
        [Input]
        public TextAsset stripe3;
        [Input]
        public TextAsset stripe4;
        [Input]
        public TextAsset stripe5;
        [Input]
        public TextAsset stripe6;
        [Input]
        public TextAsset stripe7;
        [Input]
        public TextAsset stripe8;

        [Output]
        public Texture8 texture;

        /// <summary>
        /// Raw encoded bytes of each stripe asset. They are null when that input was not connected,
        /// in which case ApplyStripe skips the layer.
        /// </summary>
        byte[] stripe1Array;
        byte[] stripe2Array;
        byte[] stripe3Array;
        byte[] stripe4Array;
        byte[] stripe5Array;
        byte[] stripe6Array;
        byte[] stripe7Array;
        byte[] stripe8Array;

        public override void Init(Graph parent = null)
        {
            base.Init(parent);

            if (graph != null)
            {
                if (texture == null)
                    texture = new Texture8(graph.textureSize);

                ReadValue<TextAsset>("stripe1", out stripe1);
                ReadValue<TextAsset>("stripe2", out stripe2);
                ReadValue<TextAsset>("stripe3", out stripe3);
                ReadValue<TextAsset>("stripe4", out stripe4);
                ReadValue<TextAsset>("stripe5", out stripe5);
                ReadValue<TextAsset>("stripe6", out stripe6);
                ReadValue<TextAsset>("stripe7", out stripe7);
                ReadValue<TextAsset>("stripe8", out stripe8);

                if (stripe1 != null)
                {
                    stripe1Array = stripe1.bytes;
                }
                if (stripe2 != null)
                {
                    stripe2Array = stripe2.bytes;
                }
                if (stripe3 != null)
                {
                    stripe3Array = stripe3.bytes;
                }
                if (stripe4 != null)
                {
                    stripe4Array = stripe4.bytes;
                }
                if (stripe5 != null)
                {
                    stripe5Array = stripe5.bytes;
                }
                if (stripe6 != null)
                {
                    stripe6Array = stripe6.bytes;
                }
                if (stripe7 != null)
                {
                    stripe7Array = stripe7.bytes;
                }
                if (stripe8 != null)
                {
                    stripe8Array = stripe8.bytes;
                }

            }
        }

        private void ReadInputs(){
            ReadValue<int>("flags", out flags);
        }

        public override void Process()
        {
            ReadInputs();

            if (texture.bytes == null)
            {
                return;
            }

            // One short per pixel holds the sum of up to eight layers, at most 8 × 255 = 2040,
            // without wrapping the way a byte would.
            short[] intermediateBuf = new short[graph.textureSize * graph.textureSize];

            // Example: flags 5 (binary 101) applies stripe1 and stripe3 and skips the rest.
            if ((flags & 1) != 0)
                ApplyStripe(ref intermediateBuf, stripe1Array);

            if ((flags >> 1 & 1) != 0)
                ApplyStripe(ref intermediateBuf, stripe2Array);

            if ((flags >> 2 & 1) != 0)
                ApplyStripe(ref intermediateBuf, stripe3Array);

            if ((flags >> 3 & 1) != 0)
                ApplyStripe(ref intermediateBuf, stripe4Array);

            if ((flags >> 4 & 1) != 0)
                ApplyStripe(ref intermediateBuf, stripe5Array);

            if ((flags >> 5 & 1) != 0)
                ApplyStripe(ref intermediateBuf, stripe6Array);

            if ((flags >> 6 & 1) != 0)
                ApplyStripe(ref intermediateBuf, stripe7Array);

            if ((flags >> 7 & 1) != 0)
                ApplyStripe(ref intermediateBuf, stripe8Array);


            for (int i = 0; i < intermediateBuf.Length; i++)
            {
                short val = intermediateBuf[i];
                // Sums above a byte saturate: 200 + 100 = 300 is stored as 255.
                if (val < 256)
                    texture.bytes[i] = (byte)val;
                else
                    texture.bytes[i] = 255;
            }
        }

        /// <summary>
        /// Each record starts with a little-endian signed 16-bit count. A negative count is a
        /// constant run of −count pixels whose value is the next byte, for three bytes per record.
        /// A positive count is followed by that many literal bytes, each added to one pixel. The
        /// loop needs at least two bytes left to read a header.
        /// </summary>
        private void ApplyStripe(ref short[] buf, byte[] bytes)
        {
            if (bytes == null)
                return;

            int i = 0, j = 0;
            while (i < bytes.Length - 1)
            {
                // Example: bytes FD FF 40 read as −3 and add 64 to the next three pixels; bytes 02
                // 00 0A 14 add 10 and 20 to two pixels.
                short num = (short)(bytes[i] + (bytes[i + 1] << 8));
                if (num < 0)
                {
                    // Constant run
                    byte val = bytes[i + 2];

                    if (val != 0)
                    {
                        for (; num < 0; num++)
                        {
                            buf[j] += val;
                            j++;
                        }
                    }
                    else
                    {
                        // A zero run adds nothing, so j simply jumps ahead by −num pixels.
                        j -= num;
                    }
                    i += 3;
                }
                else
                {
                    // Skips the two header bytes, so i now points at the first literal value.
                    i += 2;

                    while (num > 0)
                    {
                        // Add one value from the bytes[] array
                        buf[j] += bytes[i];

                        num--;
                        j++; // Next output location
                        i++; // Next input location
                    }
                }
            }

        }
        public override void Destroy()
        {
            if(texture != null){
                texture.Destroy();
                texture = null;
            }

            stripe1Array = null;
            stripe2Array = null;
            stripe3Array = null;
            stripe4Array = null;
            stripe5Array = null;
            stripe6Array = null;
            stripe7Array = null;
            stripe8Array = null;
        }
    }
}
