/*
 * Combines two 8-bit textures pixel by pixel using the selected mode, writing into an output
 * buffer that Init allocates once at the graph's texture size. Process reads both inputs. For
 * Lighten and Subtract it runs a dedicated loop and returns; for the other modes it picks a byte
 * function through a delegate and applies it over every pixel. Every mode keeps its results within
 * 0..255.
 */
using UnityEngine;

namespace JALVIVIK.MaterialGraph{
    public class GrayscaleBlendNode : Node
    {
        [Input]
        public Texture8 a;
        [Input]
        public Texture8 b;

        public enum Mode{
            Normal,
            Lighten,
            Darken,
            Multiply,
            Average,
            Add,
            Subtract,
        }

        /// <summary>
        /// Read on each Process call, so a change of mode takes effect on the next run.
        /// </summary>
        public Mode mode = Mode.Normal;

        [Output]
        public Texture8 output;

        /// <summary>
        /// Reassigned each time Process runs in one of the delegate-based modes.
        /// </summary>
        private BlendDelegate blendDelegate;

        public override void Init(Graph parent = null)
        {
            base.Init(parent);

            if(graph != null && output == null)
                output = new Texture8(graph.textureSize);
        }

        private void ReadInputs(){
            ReadValue<Texture8>("a", out a);
            ReadValue<Texture8>("b", out b);
        }

        public override void Process()
        {
            ReadInputs();

            int pixelCount = graph.textureSize*graph.textureSize;

            switch(mode){
                case Mode.Normal:
                    blendDelegate = new BlendDelegate(BlendNormal);
                    break;
                case Mode.Lighten:
                    Lighten(pixelCount);
                    return;
                case Mode.Darken:
                    blendDelegate = new BlendDelegate(BlendDarken);
                    break;
                case Mode.Multiply:
                    blendDelegate = new BlendDelegate(BlendMultply);
                    break;
                case Mode.Average:
                    blendDelegate = new BlendDelegate(BlendAverage);
                    break;
                case Mode.Add:
                    blendDelegate = new BlendDelegate(BlendAdd);
                    break;
                case Mode.Subtract:
                    Subtract(pixelCount);
                    return;
            }

            for (int i = 0; i < graph.textureSize*graph.textureSize; i++)
                output.bytes[i] = blendDelegate(a.bytes[i],b.bytes[i]);
            
        }

        private delegate byte BlendDelegate(byte a, byte b);

        private byte BlendNormal(byte a, byte b){
            return a;
        }

        private byte BlendLighten(byte a, byte b){
            return (a > b)? a : b;
        }

        private byte BlendDarken(byte a, byte b){
            return (a < b)? a : b;
        }

        private byte BlendMultply(byte a, byte b){
            // Scales the product back to 0..255: 200 and 128 give 25600/255 = 100.
            return (byte) ((a*b) / 255);
        }

        private byte BlendAverage(byte a, byte b){
            // The sum is computed as an int, so 200 and 100 give 150 without overflowing a byte.
            return (byte) ((a+b) / 2);
        }

        private byte BlendAdd(byte a, byte b){
            // Widened to uint so that 200 + 100 = 300 can be detected and clamped to 255.
            uint sum = (uint)a + (uint)b;
            return (byte)((sum <= 255 )? sum : 255);     
        }

        /// <summary>
        /// Writes the larger of the two bytes for each pixel; for example, 40 and 90 give 90.
        /// </summary>
        private void Lighten(int pixelCount ){

            byte[] bytesOfA = a.bytes;
            byte[] bytesOfB = b.bytes;

            for(int i = 0; i < pixelCount; i++){
                byte aValue = bytesOfA[i];
                byte bValue = bytesOfB[i];

                output.bytes[i] = (bValue > aValue)? bValue : aValue;
            }
        }

        private void Subtract( int pixelCount ){

            byte[] bytesOfA = a.bytes;
            byte[] bytesOfB = b.bytes;

            for(int i = 0; i < pixelCount; i++){
                byte aValue = bytesOfA[i];
                byte bValue = bytesOfB[i];

                // Clamps at 0 instead of letting the byte wrap: 50 − 80 gives 0, and 80 − 50 gives
                // 30.
                output.bytes[i] = (bValue > aValue)? (byte)0 :(byte)(aValue - bValue);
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
