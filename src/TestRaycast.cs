/*
 * On each physics step, casts a ray from testCamera through the mouse position and reads the
 * transform it hits. The result is not kept.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class TestRaycast : MonoBehaviour
{
    /// <summary>
    /// Keeps values that were serialised under the old field name.
    /// </summary>
    [FormerlySerializedAs("camera")]
    public Camera testCamera;

    void FixedUpdate()
    {
        var ray = testCamera.ScreenPointToRay(Input.mousePosition);
        
        if (Physics.Raycast(ray, out var hit))
        {
            var whatIHit = hit.transform;
        }
    }
}
