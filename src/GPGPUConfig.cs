using UnityEngine;

public class GPGPUConfig : ScriptableObject
{
}
