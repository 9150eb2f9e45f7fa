using UnityEngine;

// Token: 0x020002E9 RID: 745
public class ConstructionModuleDesc : MonoBehaviour
{
    // Token: 0x04001B37 RID: 6967
    public int droneCount;

    // Token: 0x04001B38 RID: 6968
    public float buildRange;

    // Token: 0x04001B39 RID: 6969
    public Vector3 droneEjectPos;
}
