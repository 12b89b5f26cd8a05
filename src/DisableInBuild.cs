/*
 * Deactivates its whole GameObject whenever this component becomes enabled.
 */
using UnityEngine;

public class DisableInBuild : MonoBehaviour
{
    private void OnEnable()
    {
        gameObject.SetActive(false);
    }
}
