/*
 * Pairs one sector's fill image with the graph that owns it.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISectorFan : MonoBehaviour
{
	public UISectorGraph graph;

	public Image fanImage;
}
