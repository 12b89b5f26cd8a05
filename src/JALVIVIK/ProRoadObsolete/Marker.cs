/*
 * Stores the settings of one marker: start and end flags that exclude each other, plus height and
 * tilt values kept as plain serialized fields.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace JALVIVIK.ProRoadObsolete
{
    public class Marker : MonoBehaviour
    {
        /// <summary>
        /// FormerlySerializedAs lets data saved under the older field names load into these fields.
        /// </summary>
        [FormerlySerializedAs("_start")]
        [SerializeField]
        [HideInInspector]
        private bool m_start;

        [FormerlySerializedAs("_end")]
        [SerializeField]
        [HideInInspector]
        private bool m_end;

        public bool straight
        {
            get
            {
                return this.m_start || this.m_end;
            }
        }

        public bool start
        {
            get { return m_start; }
            // Assigning start always clears end, even when the value is false, so start = false
            // leaves both flags false; end behaves the same way.
            set
            {
                m_start = value;
                m_end = false;
            }
        }

        public bool end
        {
            get { return m_end; }
            set
            {
                m_end = value;
                m_start = false;
            }
        }

        public bool overrideTerrainHeight;
        public float height;

        public float heightOffset
        {
            get { return m_heightOffset; }

            set
            {
                m_heightOffset = value;
            }
        }

        [SerializeField]
        private float m_heightOffset;

        public int elevationResolution;

        public float leftTilt;
        public float rightTilt;
    }
}
