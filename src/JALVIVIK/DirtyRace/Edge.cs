/*
 * Unity component holding two Node references and a cost, without behaviour.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class Edge : MonoBehaviour
    {
        public Node first;
        public Node second;
        public float cost;

    }
}
