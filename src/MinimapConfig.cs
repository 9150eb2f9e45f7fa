/*
 * Carries one integer type value set in the inspector.
 */
using UnityEngine;

public class MinimapConfig : MonoBehaviour
{
	public int type;
}
