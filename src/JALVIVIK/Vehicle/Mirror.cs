/*
 * Mirror part with no behaviour of its own: every override defers to VComp, and SetProp discards
 * exceptions.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class Mirror : VComp
    {
        public override void Init()
        {
            base.Init();
        }

        public override void SetProp(VProp newProp)
        {
            try
            {
                base.SetProp(newProp);
            }
            catch
            {
            }
        }

        public override VProp GetProp()
        {
            return base.GetProp();
        }
    }
}
