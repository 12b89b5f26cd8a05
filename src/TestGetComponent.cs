using UnityEngine;

public class TestGetComponent : MonoBehaviour
{
    public GameObject testObj;
    private TestComponent test;

    private void Awake() {
        
    }
    
    public TestComponent GetParentComp() {
        return (TestComponent)FindComponentUp(transform, "TestComponent");
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Checks tr first, then each parent in turn, and returns the first match by type name, or null
    /// past the root.
    /// </summary>
    public Component FindComponentUp(Transform tr, string compName)
    {
        Component comp = tr.GetComponent(compName);
        if(comp == null && tr.parent != null)
        {
            return FindComponentUp(tr.parent, compName);
        }
        return comp;
    }
}
