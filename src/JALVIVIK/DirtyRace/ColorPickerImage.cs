using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
	// The paint panel's colour palette: an image showing the hue held in its color, lightened to white
	// towards the left and darkened to black towards the bottom. PaintPanel reads the picked colour from
	// the crosshair's place in its rectTransform; drawing the palette is the renderer's part.
	public class ColorPickerImage : Image
	{
	}
}
