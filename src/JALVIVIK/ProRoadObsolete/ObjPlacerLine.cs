/*
 * Stores a list of object layers and placement settings for a component. In Awake, which also runs
 * in edit mode, it ensures a Markers child with at least two markers and an Objects child. If no
 * layers exist yet, Awake copies the hidden single-object fields into a first layer.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.ProRoadObsolete
{
    [ExecuteInEditMode]
    [SelectionBase]
    public class ObjPlacerLine : MonoBehaviour
    {
        public List<ObjPlacerLineLayer> layers = new List<ObjPlacerLineLayer>();

        /// <summary>
        /// The getter replaces a null path or one not starting with "Assets" with "Assets" and
        /// stores it, so every read begins with "Assets"; the setter applies the same rule to the
        /// assigned value.
        /// </summary>
        public string assetPath
        {
            get
            {
                if (this.m_assetPath == null || !this.m_assetPath.StartsWith("Assets"))
                {
                    this.m_assetPath = "Assets";
                }

                return this.m_assetPath;
            }
            set
            {
                this.m_assetPath = value;
                if (this.m_assetPath == null || !this.m_assetPath.StartsWith("Assets"))
                {
                    this.m_assetPath = "Assets";
                }
            }
        }

        public Transform markers
        {
            get
            {
                return this.m_markers;
            }
        }
                
        [TooltipAttribute ("Empty string: random order")]
        public string pattern = "";
        
        public int count = 1;
        public bool align = true;
        
        [HideInInspector]
        public bool combineMeshes;

        /// <summary>
        /// These hidden fields feed Awake, which copies them into a new layer when layers is empty
        /// and input is set.
        /// </summary>
        [HideInInspector]
        public GameObject input;
        
        [HideInInspector]
        public float offsetYmin;

        [HideInInspector]
        public float offsetYmax;

        [HideInInspector]
        public Vector3 objectRotation = Vector3.zero;

        [HideInInspector]
        public Vector3 objectScale = Vector3.one;
        
        public int randomSeed;

        [SerializeField]
        private Transform m_markers;
        
        /// <summary>
        /// Not serialized; Awake finds or creates it every time the component wakes.
        /// </summary>
        private Transform objects;

        [SerializeField]
        private string m_assetPath = "Assets";

        public static string version = "ObjPlacerLine[Obsolete] v0.4.1";

        [HideInInspector]
        [SerializeField]
        private bool m_closed;

        /// <summary>
        /// transform.hasChanged is set only when the value actually changes, so assigning the
        /// current value does nothing.
        /// </summary>
        public bool closed
        {
            get
            {
                return this.m_closed;
            }
            set
            {
                if (this.m_closed != value)
                {
                    transform.hasChanged = true;
                    this.m_closed = value;
                }
            }
        }

        public List<BiarcInterpolation.Arc[]> biarcChain = new List<BiarcInterpolation.Arc[]>();

        void Awake()
        {
            // Reuses an existing child named Markers, or creates one at the local origin with unit
            // scale.
            this.m_markers = transform.Find("Markers");
            if (m_markers == null)
            {
                var go = new GameObject("Markers");
                this.m_markers = go.transform;
                this.m_markers.SetParent(transform, false);
                this.m_markers.localPosition = Vector3.zero;
                this.m_markers.localScale = Vector3.one;
                this.m_markers.rotation = Quaternion.identity;
            }

            // Tops Markers up to two children and adds none if two or more exist. From zero
            // children it adds one marker at local x = −10 (i = 2) and one at x = 10 (i = 1); from
            // one child it adds only the x = 10 marker.
            for (int i = 2 - markers.transform.childCount; i > 0; i--)
            {
                var go = new GameObject("Marker");
                go.transform.SetParent(markers.transform, false);
                go.transform.localPosition = Vector3.left * (10 * (i == 1 ? -1 : 1));
            }

            this.objects = transform.Find("Objects");
            if (this.objects == null)
            {
                var go = new GameObject("Objects");
                this.objects = go.transform;
                this.objects.SetParent(transform, false);
                this.objects.localPosition = Vector3.zero;
                this.objects.rotation = Quaternion.identity;
                this.objects.localScale = Vector3.one;
            }

            // Runs only when no layers exist and input is set, so waking again with layers present
            // adds no duplicate.
            if (layers.Count == 0 && input != null)
            {
                var layer = new ObjPlacerLineLayer();
                layer.sourceObject = input;
                layer.rotation = objectRotation;
                layer.scale = objectScale;
                layer.offsetYmin = offsetYmin;
                layer.offsetYmax = offsetYmax;
                layers.Add(layer);
            }

            if (assetPath == null || !assetPath.StartsWith("Assets"))
            {
                assetPath = "Assets";
            }
        }
    }

    [System.Serializable]
    public class ObjPlacerLineLayer
    {
        public float offsetYmin;
        public float offsetYmax;
        public Vector3 rotation = Vector3.zero;
        public Vector3 scale = Vector3.one;
        public GameObject sourceObject = null;
    }
}
