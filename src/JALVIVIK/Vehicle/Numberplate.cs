/*
 * Shows the car's number plate text. On Init it reads the text from the root Stats part, strips
 * its surrounding double quotes, and writes it to the TextMesh on the "logo" child.
 */
using System;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class Numberplate : VComp
	{
		private string logoText = "";
		public string LogoText
		{
			get
			{
				return logoText;
			}
			set
			{
				string text = value;
				// Text is capped at 11 characters. A 14-character value keeps its first 11.
				if (text.Length > 11)
				{
					text = text.Substring(0, 11);
				}
				logoText = text;
			}
		}

		public override void Init()
		{
			base.Init();
			if (!inited)
			{
				return;
			}
			Stats stats = (Stats)base.car.Get("Stats", "Root");
			if (stats != null)
			{
				// Trim removes double quotes only from the two ends, not from inside the text.
				LogoText = stats.NumberPlate.Trim('"');
			}
			Transform transform = VFactory.FindChild(base.transform, "logo");
			if (!(transform != null))
			{
				return;
			}
			TextMesh component = transform.GetComponent<TextMesh>();
			if (component != null)
			{
				component.text = LogoText;
			}
		}

		public override void SetProp(VProp newProp)
		{
			try
			{
				base.SetProp(newProp);
			}
			catch (Exception)
			{
			}
		}

		public override VProp GetProp()
		{
			return base.GetProp();
		}
	}
}
