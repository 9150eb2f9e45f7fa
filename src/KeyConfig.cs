using UnityEngine;

/// <summary>
/// The default key bindings, one per BuiltinKey id, that the options can override. Its values
/// are the asset's data (Resources/KeyConfig).
/// </summary>
public class KeyConfig : ScriptableObject
{
	public BuiltinKey[] builtinKeys;
}
