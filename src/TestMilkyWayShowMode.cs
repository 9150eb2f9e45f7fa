using UnityEngine;

/// <summary>
/// Forces the star-map display mode every frame while a view is assigned.
/// </summary>
public class TestMilkyWayShowMode : MonoBehaviour
{
    public UIMilkyWay milkyWay;

    public int showMode = 1;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (milkyWay != null)
        {
            milkyWay.showMode = showMode;
        }
    }
}
