/*
 * MonoBehaviour carrying an inc item id list and a capacity defaulting to 10000.
 */
using UnityEngine;

public class SpraycoaterDesc : MonoBehaviour
{
	public int[] incItemId;

	public int incCapacity = 10000;
}
