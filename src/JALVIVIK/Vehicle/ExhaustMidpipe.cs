using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.Vehicle 
{
    /// <summary>
    /// Component that controls midpipe of exhaust system, its twin and inline muffler attachment.
    /// </summary>
    public class ExhaustMidpipe : VComp
    {
        public float performanceRate = 1f;

        /// <summary>
        /// Check if this midpipe is designed for V engines.
        /// </summary>
        public bool forV = false;

        public Transform tipPositionR;

        public Transform tipPositionL;

        /// <summary>
        /// Marks a vertical exhaust tip.
        /// </summary>
        public bool verticalTip;

        /// <summary>
        /// Marks an exhaust tip placed at the side skirt.
        /// </summary>
        public bool sideSkirtTip;

        /// <summary>
        /// Set accepted muffler models for this pipe system with this pattern: [manifacturer name]/[model].
        /// Do not use Instantiate methods to create muffler models under midpipe objects! Add then manually
        /// from prefab.
        /// </summary>
        public string[] mufflersFit;

        /// <summary>
        /// Checks if this pipe system is dual. Used for internal calculations.
        /// </summary>
        [HideInInspector]
        public bool twin;

        /// <summary>
        /// Distortion rate according to muffler is installed (2, twin) or not (0).
        /// </summary>
        [HideInInspector]
        public float distortion;

        /// <summary>
        /// Gets the muffler attached to the left mount.
        /// </summary>
        public Muffler LeftMuffler
        {
            get
            {
                return leftMuffler;
            }
        }

        /// <summary>
        /// Check if there is a left muffle attached to this system.
        /// </summary>
        public bool hasLeftMufler
        {
            get
            {
                return leftMuffler != null;
            }
        }

        /// <summary>
        /// Check if there is a right muffler attached to this system.
        /// </summary>
        public bool hasRightMuffler
        {
            get
            {
                return rightMuffler != null;
            }
        }

        private Transform mufflerMountL;
        private Transform mufflerMountR;
        private Muffler leftMuffler;
        private Muffler rightMuffler;
        private ExhaustManifold manifold;
        private int mufflerCount = 0;
        private VTimer timer;

        /// <summary>
        /// Initializes the midpipe, finds its muffler mounts and mufflers and updates the manifold.
        /// </summary>
        public override void Init()
        {
            base.Init();
            timer = new VTimer(2000);
            mufflerMountL = VFactory.FindChild(this.transform, "MufflerMountL");
            mufflerMountR = VFactory.FindChild(this.transform, "MufflerMountR");
            // A twin system needs both mounts; a single mount is treated as a single pipe.
            twin = mufflerMountL != null && mufflerMountR != null;
            leftMuffler = mufflerMountL != null ? (mufflerMountL.gameObject.GetComponentInChildren<Muffler>()) : null;
            mufflerCount = (leftMuffler != null) ? 1 : 0;
            rightMuffler = mufflerMountR != null ? (mufflerMountR.gameObject.GetComponentInChildren<Muffler>()) : null;
            mufflerCount += (rightMuffler != null) ? 1 : 0;
            // Twin: 0, 1 or 2 mufflers give 1, 0.5 or 0. Single: 0 or 1 muffler gives 1 or 0.
            distortion = twin ? (2 - mufflerCount) / 2f : 1 - mufflerCount;
            // The manifold is looked up only after base init succeeds. Its power is recalculated
            // so it reflects the mufflers just found.
            if (inited)
            {
                manifold = (ExhaustManifold)car.Get("ExhaustManifold", "Root");
                if (manifold != null)
                {
                    manifold.RecalculatePower(car);
                }
            }
        }

        /// <summary>
        /// Only re-finds the mounts. The muffler references keep whatever Init last set, and are
        /// null if Init never ran.
        /// </summary>
        private void getMufflers()
        {
            mufflerMountR = VFactory.FindChild(this.transform, "MufflerMountR");
            mufflerMountL = VFactory.FindChild(this.transform, "MufflerMountL");
        }

        private void Update()
        {
            if (!inited) return;
            if (timer.Tick())
            {
                // Wear grows with engine speed: 3000 RPM takes 0.0003 per timer tick. Wear stops
                // once modifier is 0.1 or less, so it can end up to one step below 0.1.
                if (car.RPM > 0 && modifier > 0.1f)
                {
                    modifier -= car.RPM * 0.0000001f;
                }
            }
        }

        /// <summary>
        /// Gets the exhaust tip transforms, right first, taken from the mufflers or the pipe itself.
        /// </summary>
        /// <returns>Tip transforms of the mounted sides.</returns>
        public Transform[] GetTipPosition()
        {
            if (!inited) getMufflers();
            List<Transform> t = new List<Transform>();

            if (mufflerMountR != null)
            {
                // Right is added first, so callers get [right, left] on a twin and one entry on a
                // single pipe. A mount without a muffler uses the pipe's own tip.
                t.Add(rightMuffler != null ? rightMuffler.TipPosition : tipPositionR);
            }
            if (mufflerMountL != null)
            {
                t.Add(leftMuffler != null ? leftMuffler.TipPosition : tipPositionL);
            }
            return t.ToArray();
        }

        public float GetAccumulatedModifier()
        {
            float m = modifier;
            if (!inited) getMufflers();
            if (mufflerMountL != null)
            {
                // Each muffler is averaged into the running value, and an empty mount costs 5%.
                // Left is applied first, so on a twin the right muffler weighs half. Example:
                // modifier 1, left 0.5, right 1 gives 0.75, then 0.875.
                m = leftMuffler != null ? (leftMuffler.Modifier + m) / 2f : m * 0.95f;
            }

            if (mufflerMountR != null)
            {
                m = rightMuffler != null ? (rightMuffler.Modifier + m) / 2f : m * 0.95f;
            }
            return m;
        }

        public float GetMidpipePerformanceRate()
        {
            float a = performanceRate;
            if (!inited) getMufflers();
            if (mufflerMountL != null)
            {
                // An empty mount counts as 0.93. One unit is subtracted per mount below, so rates
                // add as offsets from 1. Example: pipe 1.0 with a 1.1 muffler gives 1.1, and with
                // none gives 0.93.
                a += leftMuffler != null ? leftMuffler.performanceRate : 0.93f;
            }
            if (mufflerMountR != null)
            {
                a += rightMuffler != null ? rightMuffler.performanceRate : 0.93f;
            }
            a -= twin ? 2 : 1;
            return a;
        }

        /// <summary>
        /// Checks if this midpipe is fit for installing a muffler checking muffler accepted models.
        /// </summary>
        /// <param name="mufflerName">Muffler model.</param>
        /// <param name="mufflerBrand">Muffler brand.</param>
        /// <returns>True if the muffler is accepted.</returns>
        public bool CheckFit(string mufflerName, string mufflerBrand)
        {
            bool fit = false;
            // Entries must match "brand/model" exactly, case included. A null mufflersFit throws
            // in the loop.
            string value = string.Format("{0}/{1}", mufflerBrand, mufflerName);
            foreach (string s in mufflersFit)
            {
                if (s == value)
                {
                    fit = true;
                    break;
                }
            }
            return fit;
        }

        /// <summary>
        /// Sets the prop of this midpipe.
        /// </summary>
        /// <param name="newProp">Midpipe prop.</param>
		public override void SetProp(VProp newProp)
        {
            // Any exception from the base is swallowed, so a prop that fails part way leaves the
            // midpipe partly updated and the caller is not told.
            try
            {
                base.SetProp(newProp);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Gets the prop of this midpipe.
        /// </summary>
        /// <returns>Midpipe prop.</returns>
        public override VProp GetProp()
        {
            return base.GetProp();
        }

        public override string GetDetailedInfo(string str)
        {
            str = str.Replace("[enginetype]", GetLabelForDetailedInfo(string.Format("enginetype.{0}", forV ? "v" : "inline")));
            // Shown as an offset from 1: 1.15 gives "15%", 0.9 gives "-10%", and exactly 1 shows
            // "-".
            str = str.Replace("[performance]", performanceRate == 1f
                ? "-"
                : string.Format("{0:F0}%", (performanceRate - 1f) * 100));
            return str;
        }

        /// <summary>
        /// Detaches the current object from its parent and optionally repositions it to a new parent hierarchy.
        /// </summary>
        /// <remarks>If the detachment is successful, the manifold is recalculated.</remarks>
        /// <param name="newParent">The new parent object to which this object should be attached after detaching. If <see langword="null"/>, the
        /// object will not be reassigned to a new parent.</param>
        /// <param name="detachChilds">true to detach all child objects from this object; otherwise, false.</param>
        /// <returns>true if the object was successfully detached and repositioned; otherwise, false.</returns>
        public override bool Detach(Transform newParent = null, bool detachChilds = false)
        {
            if (base.Detach(newParent, detachChilds))
            {
                // The manifold field is set only by a successful Init. Otherwise no recalculation
                // happens here.
                if(manifold != null)
                {
                    manifold.RecalculatePower(car);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// [EVENT] Checks the compatibility status of this VComp and a target VComp.
        /// </summary>
        /// <param name="comp">Target VComponent.</param>
        /// <returns>Compatibility status.</returns>
        protected override Compatibility InternalCheckCompatibility(VComp comp)
        {
            // Only a body target can be compatible, and its brand must match. V6/V8 manifolds need
            // forV, and L4/L6 need it false. Any other layout, or no manifold on the target car,
            // is accepted.
            if (comp.Id == VComponent.Body)
            {
                if (comp.Brand != brand) return Compatibility.Brand;
                // This local hides the field and reads the target's car, not this one.
                ExhaustManifold manifold = (ExhaustManifold)comp.Car.Get("ExhaustManifold", "Root");
                if (manifold != null)
                {
                    if (manifold.distribution == Motor.Distributions.V6 || manifold.distribution == Motor.Distributions.V8)
                    {
                        if (!forV)
                            return Compatibility.Manifold;
                    }
                    if (manifold.distribution == Motor.Distributions.L4 || manifold.distribution == Motor.Distributions.L6)
                    {
                        if (forV)
                            return Compatibility.Manifold;
                    }
                }
                return Compatibility.Compatible;
            }
            return Compatibility.Incompatible;
        }

        private void OnDestroy()
        {
            timer = null;
        }
    }
}
