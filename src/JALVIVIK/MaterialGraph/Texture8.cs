/*
 * Owns an 8-bit buffer with one byte per pixel. It is allocated only when the application is
 * playing and the size is above 0, so the default of 0 gives no array. Its size is tracked in
 * Graph.totalMemory.
 */
using UnityEngine;

namespace JALVIVIK.MaterialGraph{
    public class Texture8{
        public byte[] bytes;

        public Texture8(int textureSize = 0){
            if (Application.isPlaying && textureSize > 0)
            {
                bytes = new byte[textureSize*textureSize];
                Graph.totalMemory += bytes.Length;
            }
        }

        public void Destroy(){
            if (bytes != null) Graph.totalMemory -= bytes.Length;
            bytes = null;
        }
    }
}
