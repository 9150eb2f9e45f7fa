using UnityEngine;

/// <summary>
/// This component has no behaviour; both Unity callbacks are empty.
/// </summary>
public class TestProtoVerify : MonoBehaviour
{
    // Start is called before the first frame update
    private void Start()
    {
    }
    // Update is called once per frame
    private void Update()
    {
    }
}
