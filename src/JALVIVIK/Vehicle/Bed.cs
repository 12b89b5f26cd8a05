/*
 * Provides a paintable truck bed that acts as cargo storage. Init caps its capacities by any Tow
 * on the car's Root, builds a per-instance paint material, and picks which cargo box model to show
 * from the Body's used space. Once inited, Update refreshes procedural textures every frame. When
 * usingMaskInMaterial is set, the bed feeds its own mask textures to the material graph and reads
 * the graph's outputs back into the material.
 */
using System;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class Bed : VCompPaintable, ICargo
	{
		public float cargoMassCapacity;
		public float cargoSpaceCapacity;
		/// <summary>
		/// A zero here means the configured capacities have not been captured yet.
		/// </summary>
		private float initialCargoSpaceCapacity = 0;
		private float initialCargoMassCapacity = 0;
		public CargoBox[] cargoBoxes;

        // Mask
        public bool usingMaskInMaterial;
        public Texture2D baseTexture;
        public Texture2D smoothness;
        public Texture2D paintMask;


        public override void Init()
		{
			base.Init();

			for (int i = 0; i < cargoBoxes.Length; i++)
			{
				CargoBox cb = cargoBoxes[i];

				if (cb.model != null)
					cb.model.SetActive(false);
			}

			// Capturing the configured values once means a later Init still subtracts the tow from
			// the original figures. For example, space 10 with a tow needing 3 gives 7 on every
			// call, not 7 and then 4.
			if (initialCargoSpaceCapacity == 0)
			{
				initialCargoSpaceCapacity = cargoSpaceCapacity;
				initialCargoMassCapacity = cargoMassCapacity;
			}

			Tow tow = (Tow)car.Get("Tow", "Root");

			if (tow != null)
			{
				cargoSpaceCapacity = initialCargoSpaceCapacity - tow.requiredSpace;
				cargoMassCapacity = initialCargoMassCapacity - tow.mass;
			}
			else
			{
				cargoSpaceCapacity = initialCargoSpaceCapacity;
				cargoMassCapacity = initialCargoMassCapacity;
			}

			InitPaintMaterial();

			float usedSpace = 0;

			// usedSpace stays 0 unless the component is already inited, and 0 hides every cargo
			// box.
			if (inited)
			{
				Body b = (Body)car.Get("Body", "Root");

				if (b != null)
					usedSpace = b.cargoSpaceUsed;
			}

			UpdateCargoVisibility(usedSpace);
		}

		/// <summary>
		/// Texture refresh is skipped until Init has marked the component inited.
		/// </summary>
		private void Update()
		{
			if (!inited)
				return;

			UpdateProceduralTextures();
		}

		/// <summary>
		/// Only the [mass] placeholder is filled in, with one decimal place: a mass of 152.34
		/// becomes "152.3".
		/// </summary>
		public override string GetDetailedInfo(string str)
		{
			str = str.Replace("[mass]", string.Format("{0:F1}", mass));

			return str;
		}

		public float GetCargoMassCapacity()
		{
			return cargoMassCapacity;
		}

		public float GetCargoSpaceCapacity()
		{
			return cargoSpaceCapacity;
		}

		/// <summary>
		/// Hides all boxes first, then returns with none shown if there is no cargo or a Cover sits
		/// on FrameMount. Otherwise it shows the first box, in array order, whose capacity exceeds
		/// usedSpace. With capacities 2, 5, 8 and usedSpace 4, the 5 box shows; with usedSpace 9,
		/// the last box shows.
		/// </summary>
		public void UpdateCargoVisibility(float usedSpace)
		{
			if (cargoBoxes.Length == 0)
				return;

			for (int i = 0; i < cargoBoxes.Length; i++)
			{
				CargoBox cb = cargoBoxes[i];

				if (cb.model != null)
					cb.model.SetActive(false);
			}

			if (usedSpace == 0)
				return;

			if (((Cover)car.Get("Cover", "FrameMount")) != null)
				return;

			for (int i = 0; i < cargoBoxes.Length; i++)
			{
				CargoBox cb = cargoBoxes[i];

				if (cb.capacity > usedSpace)
				{
					cb.model.SetActive(true);
					return;
				}
			}

			cargoBoxes[cargoBoxes.Length - 1].model.SetActive(true);
		}

        public override void InitPaintMaterial()
        {
            if (paintableType != PaintableType.NONE)
            {
                // A new Material per bed keeps paint changes from reaching other renderers that
                // share paintMaterial.
                paintMaterialInstance = new Material(paintMaterial);
                meshRenderer.sharedMaterial = paintMaterialInstance;

                if (materialGraph != null)
                {
                    materialGraph = MaterialGraph.Graph.CreateInstance(materialGraph);
                    materialGraph.SetColor("MainColor", paintColor);

                    if (dirtMask != null)
                        materialGraph.SetTexture("DirtMask", dirtMask);

                    // Each mask texture is passed only when it is assigned, so the graph's own
                    // input stays in place for any left null.
                    if (usingMaskInMaterial)
                    {
                        if (baseTexture != null)
                        {
                            materialGraph.SetTexture("BaseTexture", baseTexture);
                        }


                        if (smoothness != null)
                        {
                            materialGraph.SetTexture("Smoothness", smoothness);
                        }

                        if (paintMask != null)
                        {
                            materialGraph.SetTexture("PaintMask", paintMask);
                        }
                    }

                    materialGraph.Init();
                }

                // Paintshop mode is set only for this call, so UpdateMaterial takes the
                // synchronous texture path. The mode returns to Normal afterwards, and
                // invalidMaterial is set.
                paintMode = PaintModes.Paintshop;
                UpdateMaterial();
                invalidMaterial = true;
                paintMode = PaintModes.Normal;
            }
        }

        protected override void UpdateMaterial()
        {
            // The base behaviour is used whenever masks are off. Both branches skip all work
            // without a renderer or graph.
            if (!hasRenderer || materialGraph == null)
                return;

            // Just to make sure compability with everything
            if (!usingMaskInMaterial)
            {
                base.UpdateMaterial();
            }
            else
            {

                if (paintMaterialInstance != null)
                {
                    if (paintMode == PaintModes.Paintshop)
                    {

                        UpdateMGProperties();


                        paintMaterialInstance.SetTexture(MaterialGraph.ShaderTexture.main, materialGraph.GetTextureSync("AlbedoSimple"));
                        paintMaterialInstance.SetColor(MaterialGraph.ShaderParam.color, Color.white);

                        paintMaterialInstance.SetTexture(MaterialGraph.ShaderTexture.metallicSmoothness, materialGraph.GetTextureSync("MetallicSmoothnessSimple"));
                        paintMaterialInstance.EnableKeyword(MaterialGraph.ShaderKeyword.metallicSmoothness);
                    }
                    else
                    {
                        // Normal mode reads the full Albedo and MetallicSmoothness outputs through
                        // GetTexture, rather than the Simple outputs fetched synchronously in the
                        // paintshop.
                        paintMaterialInstance.SetTexture(MaterialGraph.ShaderTexture.main, materialGraph.GetTexture("Albedo"));
                        paintMaterialInstance.SetColor(MaterialGraph.ShaderParam.color, Color.white);

                        paintMaterialInstance.SetTexture(MaterialGraph.ShaderTexture.metallicSmoothness, materialGraph.GetTexture("MetallicSmoothness"));
                        paintMaterialInstance.EnableKeyword(MaterialGraph.ShaderKeyword.metallicSmoothness);
                    }
                }
            }
        }
    }
}
