/*
 * Keeps a per-instance copy of a part's paint material in step with its paint color, dirt, wear
 * and rust. In Paintshop mode the material shows only the flat paint color. In Normal mode a
 * MATERIALGRAPH part gets textures built by its material graph, and a SHADER part gets dirt
 * values. Setters only raise invalidMaterial, and UpdateProceduralTextures, called repeatedly,
 * turns that flag into material updates, waiting across calls for a graph build to finish.
 * InitPaintMaterial has to run first, because UpdateMaterial does nothing while
 * paintMaterialInstance is null.
 */
using UnityEngine;
using JALVIVIK.MaterialGraph;

namespace JALVIVIK.Vehicle
{

    public class VCompPaintable : VComp
    {

        /// <summary>
        /// NONE makes InitPaintMaterial create no material copy, so UpdateMaterial returns early
        /// and the renderers keep their own materials.
        /// </summary>
        public enum PaintableType
        {
            NONE,
            SHADER,
            MATERIALGRAPH
        }
        public PaintableType paintableType = PaintableType.NONE;

        protected PaintModes paintMode = PaintModes.Paintshop;

        public MeshRenderer[] meshRenderers;

        public bool hasRenderer
        {
            get
            {
                return (meshRenderers != null && meshRenderers.Length > 0);
            }
        }

        public MeshRenderer meshRenderer
        {
            get
            {
                if (meshRenderers != null && meshRenderers.Length > 0)
                    return meshRenderers[0];
                return null;
            }
        }

        [Header("MaterialGraph properties")]
        public Graph materialGraph;
        public Material paintMaterial;
        public Texture2D dirtMask; // dirt == METALLIC map, dirtMask == ALPHA map

        /// <summary>
        /// Sent as the shader's dirt color for SHADER parts; graph parts take their dirt color from
        /// Body.dirtColor instead.
        /// </summary>
        Color dirtcolor = new Color(64 / 255.0f, 30 / 255.0f, 3 / 255.0f);

        /// <summary>
        /// Dirt starts at 0.05. These initial values bypass the setters, but every later assignment
        /// through Dirt, Wear or Rust is clamped to 0..1.
        /// </summary>
        float dirt = 0.05f;
        float wear = 0f;
        float rust = 0f;
        [SerializeField]
        protected Color paintColor = Color.yellow;

        /// <summary>
        /// Snapshot taken on entering Paintshop mode and written back on return to Normal.
        /// </summary>
        protected float savedDirt = 0;
        protected float savedWear = 0;
        protected Color savedColor = Color.black;

        protected bool invalidMaterial = true;
        /// <summary>
        /// True while UpdateProceduralTextures waits for a graph build; while it is set, a new
        /// invalidation is held until the current build has been applied.
        /// </summary>
        bool processing = false;
        protected Material paintMaterialInstance; //shader mod



        // PUBLIC

        public PaintModes PaintMode
        {
            // The save or restore runs before paintMode is assigned, so the methods it calls still
            // see the previous mode. Setting Paintshop twice in a row overwrites the snapshot with
            // the current values, and any other mode value only assigns paintMode.
            set
            {
                if (value == PaintModes.Normal)
                {
                    ApplySavedProperties();
                }
                else if (value == PaintModes.Paintshop)
                {
                    SavePaintProperties();
                }

                paintMode = value;
            }
        }

        public float Dirt
        {
            get => dirt;
            set
            {
                // The change test uses the unclamped value: with dirt already at 1, assigning 1.5
                // still invalidates even though 1 is stored again. In Paintshop mode, or without
                // renderers, the value is stored with no invalidation.
                if (value != dirt && paintMode == PaintModes.Normal && hasRenderer)
                    invalidMaterial = true;
                dirt = Mathf.Clamp01(value);
            }
        }

        public float Wear
        {
            get => wear;
            set
            {
                if (value != wear && paintMode == PaintModes.Normal && hasRenderer)
                    invalidMaterial = true;
                wear = Mathf.Clamp01(value);
            }
        }

        public float Rust
        {
            get => rust;
            set
            {
                if (value != rust && paintMode == PaintModes.Normal && hasRenderer)
                    invalidMaterial = true;
                rust = Mathf.Clamp01(value);
            }
        }

        public Color Dirtcolor
        {
            get => dirtcolor;
            set
            {
                if (paintMode == PaintModes.Normal && hasRenderer)
                    invalidMaterial = true;
                dirtcolor = value;
            }
        }

        public Color PaintColor
        {
            get => paintColor;
            set
            {
                // Invalidates in any mode and even without renderers, unlike the Dirt, Wear, Rust
                // and Dirtcolor setters.
                if (value != paintColor)
                    invalidMaterial = true;
                paintColor = value;
            }
        }

        // METHODS

        public virtual void InitPaintMaterial()
        {

            // All renderers share one new copy of paintMaterial, and the graph field is replaced
            // by the instance Graph.CreateInstance returns, which OnDestroy passes to
            // Graph.DestroyInstance. The loop needs meshRenderers to be assigned.
            if (paintableType == PaintableType.MATERIALGRAPH)
            {
                bool playing = UnityEngine.Application.isPlaying;
                paintMaterialInstance = new Material(paintMaterial);
                for (int i = 0; i < meshRenderers.Length; ++i)
                {
                    meshRenderers[i].sharedMaterial = paintMaterialInstance;
                }

                if (materialGraph != null)
                {
                    materialGraph = Graph.CreateInstance(materialGraph);
                    materialGraph.SetColor("MainColor", paintColor);
                    if (dirtMask != null)
                        materialGraph.SetTexture("DirtMask", dirtMask);
                }

                // The brief switch to Paintshop makes UpdateMaterial push the flat paint color at
                // once, instead of graph textures that have not been built yet. Raising
                // invalidMaterial afterwards makes the next UpdateProceduralTextures call in
                // Normal mode start a graph build.
                paintMode = PaintModes.Paintshop; //only update mateial for paintshop
                UpdateMaterial();
                invalidMaterial = true;
                paintMode = PaintModes.Normal;

                return;
            }
            if (paintableType == PaintableType.SHADER)
            {
                // Copies the first renderer's current material, so meshRenderers needs at least
                // one element; all renderers then share that copy, and UpdateMaterial runs in
                // Normal mode.
                paintMaterialInstance = new Material(meshRenderers[0].sharedMaterial);
                for (int i = 0; i < meshRenderers.Length; ++i)
                {
                    meshRenderers[i].sharedMaterial = paintMaterialInstance;
                }
                paintMode = PaintModes.Normal;
                UpdateMaterial();
            }
        }

        /// <summary>
        /// Returns at once when the color equals the current one. Otherwise it writes the color
        /// straight through to the graph and the material without raising invalidMaterial, unlike
        /// the PaintColor setter.
        /// </summary>
        public void SetColor(Color color)
        {
            if (color == paintColor)
                return;
            paintColor = color;
            if (hasRenderer)
            {
                if (materialGraph != null)
                {
                    UpdateMGProperties();
                }
                UpdateMaterial();
            }
        }

        // update shared material...
        protected virtual void UpdateMaterial()
        {
            if (!hasRenderer)
                return;
            if (paintMaterialInstance == null)
                return;

            if (paintableType == PaintableType.MATERIALGRAPH)
            {
                if (materialGraph == null)
                    return;

                // In the graph part's Paintshop preview, textures are removed and the paint color
                // is used directly, with metallic fixed at 42/255 (about 0.165) and smoothness at
                // 222/255 (about 0.871).
                if (paintMode == PaintModes.Paintshop)
                {
                    UpdateMGProperties();

                    paintMaterialInstance.SetTexture(ShaderTexture.main, null);
                    paintMaterialInstance.SetColor(ShaderParam.color, paintColor);
                    paintMaterialInstance.SetTexture(ShaderTexture.metallicSmoothness, null);
                    paintMaterialInstance.DisableKeyword(ShaderKeyword.metallicSmoothness);
                    paintMaterialInstance.SetFloat(ShaderParam.metallic, 42 / 255.0f);
                    paintMaterialInstance.SetFloat(ShaderParam.smoothness, 222 / 255.0f);

                    return;
                }

                paintMaterialInstance.SetTexture(ShaderTexture.main, materialGraph.GetTexture("Albedo"));
                paintMaterialInstance.SetColor(ShaderParam.color, Color.white);
                paintMaterialInstance.SetTexture(ShaderTexture.metallicSmoothness, materialGraph.GetTexture("MetallicSmoothness"));
                paintMaterialInstance.EnableKeyword(ShaderKeyword.metallicSmoothness);
            }
            else if (paintableType == PaintableType.SHADER)
            {
                // Paintshop mode forces dirt to 0 so the paint shows clean; Normal mode below
                // passes the current dirt amount, with the same fixed metallic and smoothness in
                // both.
                if (paintMode == PaintModes.Paintshop)
                {
                    paintMaterialInstance.SetColor(ShaderParam.color, paintColor);
                    paintMaterialInstance.SetFloat(ShaderParam.metallic, 42 / 255.0f);
                    paintMaterialInstance.SetFloat(ShaderParam.smoothness, 222 / 255.0f);
                    paintMaterialInstance.SetFloat(ShaderParam.dirt, 0);
                    paintMaterialInstance.SetColor(ShaderParam.dirtColor, dirtcolor);
                    return;
                }

                paintMaterialInstance.SetColor(ShaderParam.color, paintColor);
                paintMaterialInstance.SetFloat(ShaderParam.metallic, 42 / 255.0f);
                paintMaterialInstance.SetFloat(ShaderParam.smoothness, 222 / 255.0f);
                paintMaterialInstance.SetFloat(ShaderParam.dirt, dirt);
                paintMaterialInstance.SetColor(ShaderParam.dirtColor, dirtcolor);
            }

        }

        /// <summary>
        /// Meant to be called repeatedly. In Paintshop mode an invalid material is applied at once,
        /// and any wait on a graph build is dropped. In Normal mode an invalid material starts a
        /// build unless the graph is already finished. Later calls then return early until the
        /// graph reports finished, when FinalizeGraph runs and the textures reach the material.
        /// Example: Dirt changes, call 1 starts the build, calls 2 to 4 wait, and call 5 applies
        /// it. Without a graph the update lands in the same call.
        /// </summary>
        public virtual void UpdateProceduralTextures()
        {
            if (paintMode == PaintModes.Paintshop)
            {
                if (invalidMaterial)
                {
                    UpdateMGProperties();
                    UpdateMaterial();
                    invalidMaterial = false;

                    processing = false;
                }
            }

            if (paintMode == PaintModes.Normal)
            {
                if (invalidMaterial && !processing)
                {
                    if (materialGraph != null && materialGraph.finished == false)
                    {
                        UpdateMGProperties();
                        materialGraph.BuildTextures();
                    }
                    invalidMaterial = false;
                    processing = true; //start update texture

                }
            }
            if (processing)
            {
                if (materialGraph != null)
                {
                    if (materialGraph.finished == true)
                    {
                        processing = false;
                        materialGraph.FinalizeGraph(); //copy graph.textures-rt to graph.texture2d
                        UpdateMaterial();
                    }
                    return;
                }

                processing = false;
                UpdateMaterial();
            }
        }

        /// <summary>
        /// Pushes the paint color, Body.dirtColor and the clamped dirt level into the graph; it
        /// does nothing for SHADER or NONE parts or when no graph is set.
        /// </summary>
        protected virtual void UpdateMGProperties()
        {
            if (paintableType == PaintableType.MATERIALGRAPH && materialGraph != null)
            {
                materialGraph.SetColor("MainColor", paintColor);
                materialGraph.SetColor("DirtColor", Body.dirtColor);
                materialGraph.SetFloat("DirtLevel", Dirt);
            }
        }

        // PROTECTED

        protected override void InternalCommand(InternalCommandType command)
        {
            // Paint resets the snapshot to the current color with zero dirt and wear, so leaving
            // Paintshop afterwards restores a clean finish. Clean zeroes dirt through the setter,
            // so it invalidates only in Normal mode. UpdateMaterials adds the Stats component's
            // dirt and wear, skipping amounts under 0.001, and the setters cap the sum, so 0.95
            // plus 0.1 stores 1.
            switch (command)
            {
                case InternalCommandType.Paint:
                    savedColor = paintColor;
                    savedDirt = 0;
                    savedWear = 0;
                    SetColor(paintColor);
                    return;

                case InternalCommandType.Clean:
                    Dirt = 0;
                    return;

                case InternalCommandType.UpdateMaterials:
                    Stats s = (Stats)car.Get("Stats", "Root");
                    if (s != null)
                    {
                        if (s.Dirt >= 0.001f)
                            Dirt += s.Dirt;
                        if (s.Wear >= 0.001f)
                            Wear += s.Wear;
                    }
                    break;
            }
        }


        #region custom props

        /// <summary>
        /// Any exception from the base class or from reading the paint values is swallowed, so a
        /// failing prop leaves applied whatever was set before the failure.
        /// </summary>
        public override void SetProp(VProp newProp)
        {
            try
            {
                base.SetProp(newProp);
                GetPaintProperties(ref newProp);
            }
            catch
            {

            }

        }

        public override VProp GetProp()
        {
            VProp p = base.GetProp();
            SetPaintProperties(ref p);
            return p;
        }

        /// <summary>
        /// Each value falls back to the current one when its key is missing. Each goes through the
        /// property setters, so floats are clamped to 0..1 and the setters' invalidation rules
        /// apply.
        /// </summary>
        protected virtual void GetPaintProperties(ref VProp prop)
        {
            PaintColor = prop.GetColor("Paintcolor", PaintColor);
            Dirtcolor = prop.GetColor("Dirtcolor", Dirtcolor);
            Dirt = prop.GetFloat("Dirt", Dirt);
            Wear = prop.GetFloat("Wear", Wear);
            Rust = prop.GetFloat("Rust", Rust);
        }

        protected virtual void SetPaintProperties(ref VProp prop)
        {
            prop.SetColor("Paintcolor", PaintColor);
            prop.SetColor("Dirtcolor", Dirtcolor);
            prop.SetFloat("Dirt", dirt);
            prop.SetFloat("Wear", wear);
            prop.SetFloat("Rust", rust);
        }

        #endregion



        protected virtual void SavePaintProperties()
        {
            savedColor = paintColor;
            savedDirt = Dirt;
            savedWear = Wear;

            invalidMaterial = true; //will reset to true after all...
            UpdateMaterial(); //update paintshop mode
        }

        /// <summary>
        /// Restores the paint color through the field, bypassing the PaintColor setter. Dirt and
        /// wear go through setters that still see the old mode, so invalidMaterial is raised
        /// explicitly for the next UpdateProceduralTextures call.
        /// </summary>
        protected virtual void ApplySavedProperties()
        {
            paintColor = savedColor;
            Dirt = savedDirt;
            Wear = savedWear;

            invalidMaterial = true;
            SetColor(paintColor); //update everything in normalmode...
        }

        /// <summary>
        /// Releases the graph instance made in InitPaintMaterial and the material copy;
        /// paintMaterial itself is not destroyed.
        /// </summary>
        private void OnDestroy()
        {
            if (materialGraph != null)
            {
                Graph.DestroyInstance(materialGraph);
            }
            if (paintMaterialInstance != null)
            {
                Destroy(paintMaterialInstance);
                paintMaterialInstance = null;
            }
        }

    }

}
