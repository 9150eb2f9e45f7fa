using UnityEngine;

public class GlobalConfig : ScriptableObject
{
}
