/*
 * Component holding a reference to its parent GrassGenerator.
 */
using UnityEngine;

public class GrassControlPoint : MonoBehaviour
{
    public GrassGenerator parent;
}
