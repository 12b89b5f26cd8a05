/*
 * Shows window damage through a procedural texture. Init gives this window its own graph copy with
 * Flags 0, and InitializeMaterial gives both meshes their own material copies with textures
 * cleared. FixedUpdate wears the modifier while the car is upside down in active AI modes. Update
 * marks the material dirty when the modifier changes. UpdateProceduralTextures then builds a
 * texture from a broken-window mask over several frames and copies the finished "Glass" texture
 * onto both materials. OnDestroy releases the graph and material copies.
 */
using UnityEngine;
using JALVIVIK.MaterialGraph;

namespace JALVIVIK.Vehicle
{
	public class Window : VComp
	{
		// Car destroyed windows
		public Graph materialGraph;
		public MeshRenderer windowOutside;
		public MeshRenderer windowInside;
		public Material windowMaterial;

		private bool invalidMaterial;
		/// <summary>
		/// True from BuildTextures until FinalizeGraph, so only one build runs at a time.
		/// </summary>
		private bool processing;
		float currentModifier;

		Material insideMaterialInstance;
		Material outsideMaterialInstance;

		public override void Init()
		{
			base.Init();
			// Setup a copy of the graph for us to work with
			if (materialGraph != null)
			{
				materialGraph = Graph.CreateInstance(materialGraph);
				materialGraph.SetInt("Flags", 0);
				materialGraph.Init();
			}
			InitializeMaterial();
			// -1 makes the first Update mark the material dirty and build the initial texture.
			currentModifier = -1;

		}
		
		void FixedUpdate()
		{
			if (!inited) return;

			// Make windows pop outside when flipped upsidedown
			if (car.IsUpside && modifier>0.01f && car.AiMode != AIMode.Parking && car.AiMode != AIMode.Stop && car.AiMode != AIMode.Finish && car.AiMode != AIMode.TowWait && car.AiMode != AIMode.Towed)
			{
				// Loses 0.01 per physics step until the modifier is 0.01 or below.
				modifier -= 0.01f;
			}
		}

		void Update()
		{
			// Both checks must differ. For example, a stored 0.96 and a modifier of 0.955 (which
			// rounds to the nearest 0.02, giving 0.96) trigger no rebuild.
			if (modifier != currentModifier && Mathf.Round(modifier*50)/50 != currentModifier)
			{
				currentModifier = modifier;
				invalidMaterial = true;
			}

			UpdateProceduralTextures();
		}

		public void UpdateProceduralTextures()
		{
			if (materialGraph != null)
			{
				// A new build waits until the graph is idle and no build of ours is pending.
				if (invalidMaterial && !materialGraph.finished && !processing)
				{
					UpdateMGProperties();
					materialGraph.BuildTextures();
					invalidMaterial = false;
					processing = true;
				}

				// Completion is polled every frame, and the result is applied only once.
				if (materialGraph.finished && processing)
				{
					processing = false;
					materialGraph.FinalizeGraph();
					UpdateMaterial();
				}
			}
		}

		void UpdateMGProperties()
		{
			if (materialGraph != null)
			{
				// How much "health" is left around health/5ish windows
				float available = 1f-maxDamage;
				float oneUnitMasterHealth = available/5f;
				available -= oneUnitMasterHealth;

				// How much "health" a single window consumes
				// A single window has at most 1*oneUnitMasterHealth
				float hs = available / 7; // / (max-min)
				// Example with maxDamage 0.2: available is 0.8, one unit is 0.16, the remaining
				// 0.64 gives hs ≈ 0.0914. Modifier 0.5 gives (0.5 - 0.08) / 0.0914 ≈ 4.6, which
				// floors to 4 broken. The result is kept between 0 and 8.
				int broken = Mathf.Max(Mathf.Min(Mathf.RoundToInt(Mathf.Floor((1f-modifier-(oneUnitMasterHealth/2f))/hs)), 8), 0);

				// Bits of a mask are used to select which pieces of geometry are transparent (damaged) and
				// which are tinted steel, therefore 1 bit per window
				int mask = (1 << broken) - 1;
				materialGraph.SetInt("Flags", mask);
			}
		}

		protected void UpdateMaterial()
		{
            // Skips the update until both material copies and the graph exist.
            if (outsideMaterialInstance == null || insideMaterialInstance == null || outsideMaterialInstance == null || insideMaterialInstance == null || materialGraph == null)
            {
                return;
            }

            // The same Glass texture serves as albedo, metallic-smoothness, occlusion and
            // emission, with One / OneMinusSrcColor blending.
            Texture2D texture = materialGraph.GetTexture("Glass");

            outsideMaterialInstance.SetTexture(ShaderTexture.main, texture);
            outsideMaterialInstance.SetTexture(ShaderTexture.metallicSmoothness, texture);
            outsideMaterialInstance.SetFloat(ShaderParam.glossMapScale, 0f);
            outsideMaterialInstance.EnableKeyword(ShaderKeyword.metallicSmoothness);
            outsideMaterialInstance.SetTexture(ShaderTexture.occlusion, texture);
            outsideMaterialInstance.SetFloat(ShaderParam.occlusionStrength, 1);
            outsideMaterialInstance.SetTexture(ShaderTexture.emission, texture);
            outsideMaterialInstance.SetColor(ShaderParam.emissionColor, new Color(0.65f, 0.65f, 0.65f, 1f));
            outsideMaterialInstance.EnableKeyword(ShaderKeyword.emission);
            outsideMaterialInstance.SetFloat(ShaderParam.srcBlend, (float)UnityEngine.Rendering.BlendMode.One);
            outsideMaterialInstance.SetFloat(ShaderParam.dstBlend, (float)UnityEngine.Rendering.BlendMode.OneMinusSrcColor);

            insideMaterialInstance.SetTexture(ShaderTexture.main, texture);
            insideMaterialInstance.SetTexture(ShaderTexture.metallicSmoothness, texture);
            insideMaterialInstance.SetFloat(ShaderParam.glossMapScale, 0f);
            insideMaterialInstance.EnableKeyword(ShaderKeyword.metallicSmoothness);
            insideMaterialInstance.SetTexture(ShaderTexture.occlusion, texture);
            insideMaterialInstance.SetFloat(ShaderParam.occlusionStrength, 1);
            insideMaterialInstance.SetTexture(ShaderTexture.emission, texture);
            insideMaterialInstance.SetColor(ShaderParam.emissionColor, new Color(0.65f, 0.65f, 0.65f, 1f));
            insideMaterialInstance.EnableKeyword(ShaderKeyword.emission);
            insideMaterialInstance.SetFloat(ShaderParam.srcBlend, (float)UnityEngine.Rendering.BlendMode.One);
            insideMaterialInstance.SetFloat(ShaderParam.dstBlend, (float)UnityEngine.Rendering.BlendMode.OneMinusSrcColor);
		}

		/// <summary>
		/// Each mesh gets its own copy, so texture changes never reach the shared windowMaterial.
		/// The blend settings match those in UpdateMaterial.
		/// </summary>
		private void InitializeMaterial()
		{
			outsideMaterialInstance = new Material(windowMaterial);
			outsideMaterialInstance.SetTexture(ShaderTexture.main, null);
			outsideMaterialInstance.SetTexture(ShaderTexture.metallicSmoothness, null);
			outsideMaterialInstance.DisableKeyword(ShaderKeyword.metallicSmoothness);
			outsideMaterialInstance.SetTexture(ShaderTexture.occlusion, null);
			outsideMaterialInstance.SetFloat(ShaderParam.occlusionStrength, 1);
			outsideMaterialInstance.DisableKeyword(ShaderKeyword.emission);
			outsideMaterialInstance.SetFloat(ShaderParam.srcBlend, (float)UnityEngine.Rendering.BlendMode.One);
			outsideMaterialInstance.SetFloat(ShaderParam.dstBlend, (float)UnityEngine.Rendering.BlendMode.OneMinusSrcColor);
			windowOutside.sharedMaterial = outsideMaterialInstance;

			insideMaterialInstance = new Material(windowMaterial);
			insideMaterialInstance.SetTexture(ShaderTexture.main, null);
			insideMaterialInstance.SetTexture(ShaderTexture.metallicSmoothness, null);
			insideMaterialInstance.DisableKeyword(ShaderKeyword.metallicSmoothness);
			insideMaterialInstance.SetTexture(ShaderTexture.occlusion, null);
			insideMaterialInstance.SetFloat(ShaderParam.occlusionStrength, 1);
			insideMaterialInstance.DisableKeyword(ShaderKeyword.emission);
			insideMaterialInstance.SetFloat(ShaderParam.srcBlend, (float)UnityEngine.Rendering.BlendMode.One);
			insideMaterialInstance.SetFloat(ShaderParam.dstBlend, (float)UnityEngine.Rendering.BlendMode.OneMinusSrcColor);
			windowInside.sharedMaterial = insideMaterialInstance;
		}

		/// <summary>
		/// Frees the graph instance and both material copies created in Init.
		/// </summary>
		void OnDestroy()
		{
			if (materialGraph != null)
			{
				Graph.DestroyInstance(materialGraph);
			}

			if (insideMaterialInstance != null)
			{
				Destroy(insideMaterialInstance);
				insideMaterialInstance = null;
			}
			
			if (outsideMaterialInstance != null)
			{
				Destroy(outsideMaterialInstance);
				outsideMaterialInstance = null;
			}
		}
	}
}
