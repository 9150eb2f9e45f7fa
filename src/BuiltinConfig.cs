using UnityEngine;

public class BuiltinConfig : ScriptableObject
{
}
