/*
 * Caches Unity shader property IDs and keyword strings as static fields, so materials can be set
 * through integer IDs instead of property name strings. ShaderParam holds scalar and colour
 * properties, ShaderTexture holds texture slots, and ShaderKeyword holds keyword names for the
 * normal, metallic-gloss and emission maps.
 */
using UnityEngine;

namespace JALVIVIK.MaterialGraph
{
    public class ShaderParam
    {
        /// <summary>
        /// Shader.PropertyToID returns the same ID for the same name throughout a run, so computing
        /// each ID once in a static initializer is enough.
        /// </summary>
        public static readonly int color = Shader.PropertyToID("_Color");
        public static readonly int metallic = Shader.PropertyToID("_Metallic");
        public static readonly int smoothness = Shader.PropertyToID("_Glossiness");
        public static readonly int rust = Shader.PropertyToID("_RustLevel");
        public static readonly int dirt = Shader.PropertyToID("_DirtLevel");
        public static readonly int dirtColor = Shader.PropertyToID("_DirtColor");
        public static readonly int emissionColor = Shader.PropertyToID("_EmissionColor");
        public static readonly int glossMapScale = Shader.PropertyToID("_GlossMapScale");
        public static readonly int occlusionStrength = Shader.PropertyToID("_OcclusionStrength");
        public static readonly int srcBlend = Shader.PropertyToID("_SrcBlend");
        public static readonly int dstBlend = Shader.PropertyToID("_DstBlend");
    }

    public class ShaderTexture
    {
        public static readonly int main = Shader.PropertyToID("_MainTex");
        public static readonly int metallicSmoothness = Shader.PropertyToID("_MetallicGlossMap");
        public static readonly int normal = Shader.PropertyToID("_BumpMap");
        public static readonly int occlusion = Shader.PropertyToID("_OcclusionMap");
        public static readonly int emission = Shader.PropertyToID("_EmissionMap");
    }

    public class ShaderKeyword
    {
        public static readonly string normal = "_NORMALMAP";
        public static readonly string metallicSmoothness = "_METALLICGLOSSMAP";
        public static readonly string emission = "_EMISSION";
    }
}
