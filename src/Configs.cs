/*
 * Exposes the scene's config assets through static properties backed by whichever Configs
 * component last ran Awake; each property, like loaded, yields null or false before one wakes or
 * after it is destroyed.
 */
using UnityEngine;

public class Configs : MonoBehaviour
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy; every static accessor reads it.
	/// </summary>
	private static Configs instance;

	public GlobalConfig m_global;

	public FactoryConfig m_factory;

	public GPGPUConfig m_gpgpu;

	public BuiltinConfig m_builtin;

	public ModeConfig m_freeMode;

	public CombatConfig m_combat;

	public static bool loaded => instance != null;

	private void Awake()
	{
		instance = this;
	}

	private void OnDestroy()
	{
		instance = null;
	}

	public static GlobalConfig global => (instance != null) ? instance.m_global : null;

	public static FactoryConfig factory => (instance != null) ? instance.m_factory : null;

	public static GPGPUConfig GPGPU => (instance != null) ? instance.m_gpgpu : null;

	public static BuiltinConfig builtin => (instance != null) ? instance.m_builtin : null;

	public static ModeConfig freeMode => (instance != null) ? instance.m_freeMode : null;

	public static CombatConfig combat => (instance != null) ? instance.m_combat : null;
}
