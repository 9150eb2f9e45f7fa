/*
 * Declares an empty MonoBehaviour subclass with no fields or behaviour of its own.
 */
using UnityEngine;

public class DFGBaseDesc : MonoBehaviour
{
}
