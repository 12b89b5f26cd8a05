using UnityEngine;

public class Test : MonoBehaviour
{
    public TestGetComponent root;

    private void Awake() {
        // This is 1 when a TestComponent sits on root or any ancestor.
        int value = root.GetParentComp() != null ? 1 : 0;
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
