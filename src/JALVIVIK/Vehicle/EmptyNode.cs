/*
 * Gives a component connection point its look and visibility. Awake clones both assigned materials
 * so this node's material changes stay on its own copies. IsOptional swaps between those copies
 * and scales the marker to 0.07 for optional nodes or 0.1 otherwise. Init reads the grandparent's
 * VComp Id: body, differential box, frame, exhaust manifold and bed parents show the 3D marker
 * with visualFX off, and any other kind hides it with visualFX on.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class EmptyNode : VComp
	{
		// Node to attach components. Node components connect ends, can be seen when building your own car

		public Material material;
		public Material optionalMaterial;

		public MeshRenderer mesh;

		public GameObject visualFX;

		/// <summary>
		/// Write-only, and it relies on Awake having already created the material copies; both
		/// branches leave visualFX switched off.
		/// </summary>
		public bool IsOptional
		{
			set
			{
				if (value)
				{
					mesh.material = optionalMaterialInstance;
					mesh.transform.localScale = Vector3.one*0.07f;
					visualFX.SetActive(false);
				}
				else
				{
					mesh.material = materialInstance;
					mesh.transform.localScale = Vector3.one*0.1f;
					visualFX.SetActive(false);
				}
			}
		}

		private Material materialInstance;
		private Material optionalMaterialInstance;

		void Awake()
		{
			materialInstance = Object.Instantiate(material) as Material;
			optionalMaterialInstance = Object.Instantiate(optionalMaterial) as Material;
		}

		public override void Init()
		{
			base.Init();

			if(transform.parent && transform.parent.parent)
			{
				// The grandparent must carry a VComp component, because its Id is read directly.
				VComponent parentKind = transform.parent.parent.gameObject.GetComponent<VComp>().Id;
				switch(parentKind)
				{
					case VComponent.Body:
					case VComponent.DifferentialBox:
					case VComponent.Frame:
					case VComponent.ExhaustManifold:
					case VComponent.Bed:
						Visible3D = true;
						visualFX.SetActive(false);
						break;
					default:
						Visible3D = false;
						visualFX.SetActive(true);
						break;
				}
			}
		}

	}
}
