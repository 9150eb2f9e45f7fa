/*
 * MonoBehaviour component holding only an isVertical flag and no behavior.
 */
using UnityEngine;

public class DFSConnectorDesc : MonoBehaviour
{
	public bool isVertical;
}
