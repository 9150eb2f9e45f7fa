using UnityEngine;

/// <summary>
/// The scene's global config asset, which Configs holds beside the others.
/// </summary>
public class GlobalConfig : ScriptableObject
{
}
