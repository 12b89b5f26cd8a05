/*
 * Uploads the packed 32-bit pixels of the connected texture into a new RGBA32 Texture2D each time
 * Process runs, discarding the previous one.
 */
using System;
using UnityEngine;

using System.Runtime.InteropServices;

namespace JALVIVIK.MaterialGraph
{
    public class TextureOutputNode : OutputNode
    {
        public bool sync = false;

        [GraphOutput]
        public Texture32 texture;
        [System.NonSerialized]
        public Texture2D output;

        public override void Process()
        {
            ReadValue<Texture32>("texture", out texture);

            if (texture.pixels == null)
            {
                return;
            }

            // Pinning stops the garbage collector from moving the array while its address is
            // passed to LoadRawTextureData. The finally block frees the pin even if the upload
            // throws.
            GCHandle pinnedArray = GCHandle.Alloc(texture.pixels, GCHandleType.Pinned);
            try
            {
                if(output != null){
                    DestroyImmediate(output);
                }

                IntPtr texDataPtr = pinnedArray.AddrOfPinnedObject();

                // After DestroyImmediate, Unity's overloaded null check reports the old object as
                // null, so a fresh texture is created here.
                if(output == null){
                    output = new Texture2D(
                        graph.textureSize, graph.textureSize, TextureFormat.RGBA32, false);
                }
                output.LoadRawTextureData(texDataPtr, graph.textureSize * graph.textureSize * 4);
                output.Apply();
            }
            finally
            {
                if (pinnedArray.IsAllocated)
                {
                    pinnedArray.Free();
                }
            }
        }

        public override void Destroy()
        {
            if(output != null){
                DestroyImmediate(output);
                output = null;
            }
        }

    }
}
