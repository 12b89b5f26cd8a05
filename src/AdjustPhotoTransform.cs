/*
 * Holds a photo transform and a target, and finds and caches the Camera on its own GameObject.
 */
using UnityEngine;

public class AdjustPhotoTransform : MonoBehaviour
{
    public Transform workingPhotoTransform;
    public GameObject target;

    [HideInInspector]
    public Camera previewCam;
    
    /// <summary>
    /// Returns true if a camera is cached or found. A failed lookup leaves previewCam null, so the
    /// next call looks again.
    /// </summary>
    public bool GetCamera()
    {
        if (previewCam != null)
        {
            return true;
        }
        
        previewCam = GetComponent<Camera>();

        if (previewCam == null)
        {
            return false;
        }
        
        return true;
    }
}
