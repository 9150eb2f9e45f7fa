/*
 * Holds inspector settings (lift, and speed caps for space, orbit and dock) for a ship travelling
 * between two planets' docks. Start sets currDock to dockA, dockTime to 0 and stage to −2.
 */
using UnityEngine;

public class TestShipPath2 : MonoBehaviour
{
    public Transform planetA;
    public Transform planetB;

    public Transform dockA;
    public Transform dockB;

    public int dir;

    public Transform currDock;
    public double dockTime;

    public double liftAmount = 0.5;
    public double maxSpeedSpace = 5;
    public double maxSpeedOrbit = 1;
    public double maxSpeedDock = 1;
    public int stage = -2;

    private void Start()
    {
        currDock = dockA;
        dockTime = 0; 
        stage = -2;
    }

    private void LateUpdate()
    {
    }
}
