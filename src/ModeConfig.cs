using UnityEngine;

public class ModeConfig : ScriptableObject
{
}
