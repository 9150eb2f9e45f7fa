/*
 * Empty ScriptableObject asset type that Configs exposes through its factory property.
 */
using UnityEngine;

public class FactoryConfig : ScriptableObject
{
}
