/*
 * Owns a packed 32-bit pixel array that is allocated only while the application is playing, and
 * adds or removes its size of 4 bytes per pixel to Graph.totalMemory. A second Destroy call
 * changes nothing.
 */
using UnityEngine;

namespace JALVIVIK.MaterialGraph{
    public class Texture32{
        public uint[] pixels;

        public Texture32(int textureSize){
            if(Application.isPlaying) {
                pixels = new uint[textureSize*textureSize];
                Graph.totalMemory += pixels.Length * 4;
            }
        }

        public void Destroy(){
            if (pixels != null) Graph.totalMemory -= pixels.Length * 4;
            pixels = null;
        }
    }

}
