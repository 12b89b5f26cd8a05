/*
 * Extends the UI dropdown so that each time its list opens, a DropdownCanvasLayer is added to the
 * "Dropdown List" child and linked back to this dropdown. When the blocker is later destroyed,
 * that layer is told WillClose.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
	public class CPDropdown : Dropdown
    {
        private DropdownCanvasLayer dcl;

        protected override GameObject CreateBlocker(Canvas rootCanvas)
        {
            GameObject blocker = base.CreateBlocker(rootCanvas);

            Transform list = transform.Find("Dropdown List");

            if (list != null)
            {
                dcl = list.gameObject.AddComponent<DropdownCanvasLayer>();
                dcl.cpDropdown = this;
            }

            return blocker;
        }

        protected override void DestroyBlocker(GameObject blocker)
        {
            base.DestroyBlocker(blocker);
            if (dcl != null)
            {
                dcl.WillClose();
            }
        }
    }
}
