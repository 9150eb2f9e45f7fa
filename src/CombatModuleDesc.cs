using UnityEngine;

// Token: 0x0200029D RID: 669
public class CombatModuleDesc : MonoBehaviour
{
    // Token: 0x04001F97 RID: 8087
    public int fleetProtoId;

    // Token: 0x04001F98 RID: 8088
    public Transform[] fleetTrans;
}
