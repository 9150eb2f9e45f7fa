/*
 * Declares an empty MonoBehaviour with no fields or methods.
 */
using UnityEngine;
using XGamingRuntime;

public class GCCollect : MonoBehaviour
{
}
