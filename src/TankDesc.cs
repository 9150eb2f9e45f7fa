/*
 * Unity component that exposes a single public fluid storage count.
 */
using UnityEngine;

public class TankDesc : MonoBehaviour
{
    public int fluidStorageCount;
}
