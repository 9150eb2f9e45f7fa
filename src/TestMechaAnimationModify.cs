/*
 * Declares an empty component with no fields or per-frame behaviour.
 */
using UnityEngine;
using UnityEngine.Animations;

public class TestMechaAnimationModify : MonoBehaviour
{
}
