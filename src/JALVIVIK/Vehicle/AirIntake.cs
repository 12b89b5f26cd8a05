/*
 * Places a hood or roof intake on the matching target transform of the car body and keeps its
 * paint textures updated, exposing CFM and drag through the intake interfaces.
 */
using System;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class AirIntake : VCompPaintable, IAirIntake, IAirDrag
	{
		public float cfm = 1000f;
		public float airDrag = 5f;
        [SerializeField]
        protected SizeType sizeType;

        [HideInInspector]
        public SizeType size => sizeType;

		public float CFM => cfm;
		public float Drag => airDrag;

		public override void Init()
		{
			base.Init();

			if (inited)
			{
				string path = "";

				switch (mountPosition)
				{
					case MountPosition.Hood: path = "HoodIntake"; break;
					case MountPosition.Roof: path = "RoofIntake"; break;
				}

				if (!string.IsNullOrEmpty(path))
				{
					// The child name joins mount and size, e.g. HoodIntakeMedium_Target; with no
					// body or no such child the intake keeps its own transform.
					path += $"{size}_Target";

					Body b = car.body;

					if (b != null)
					{
						Transform target = b.transform.Find(path);

						if (target != null)
						{
							transform.position = target.position;
							transform.rotation = target.rotation;
							transform.localScale = target.localScale;
						}
					}
				}
			}

			// Paint setup runs even when initialisation failed.
			InitPaintMaterial();
		}

		private void Update()
		{
			if (!inited)
				return;

			UpdateProceduralTextures();
		}

		public override string GetDetailedInfo(string str)
		{
			str = str.Replace("[cfm]", string.Format("{0:F1}", cfm));

			return str;
		}

        public enum SizeType
        {
            Small,
            Medium,
            Large
        }
    }
}
