/*
 * Holds inspector values only: a time, odd and even colours, and a break distance.
 */
using UnityEngine;

public class DebugMoveTrail : MonoBehaviour
{
    public float time = 7f;
    public Color oddColor = Color.red;
    public Color evenColor = Color.blue;
    public float breakDistance = 10.0f;
}
