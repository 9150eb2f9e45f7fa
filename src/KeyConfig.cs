using UnityEngine;

public class KeyConfig : ScriptableObject
{
}
