/*
 * Draws the orbit ring of one enemy hive on the starmap. _OnCreate clones the prefab, gives the
 * clone its own orbit material and builds a 60-point unit circle. _OnInit binds the hive passed in
 * as data and sizes the ring from the hive's orbit radius. _OnLateUpdate then places and turns the
 * ring each frame relative to the starmap's view target. Open and close only toggle the clone, and
 * _OnDestroy releases the clone and its material.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIStarmapDFHive : ManualBehaviour
{
    public UIStarmap starmap;
    [SerializeField]
    public GameObject objPrefab;

    public EnemyDFHiveSystem hive;
    private GameObject relatedObject;
    private LineRenderer orbitRenderer;
    private Material orbitMat;

    protected override void _OnCreate()
    {
        this.starmap = UIRoot.instance.uiGame.starmap;
        relatedObject = Instantiate(this.objPrefab, this.objPrefab.transform.parent);
        this.orbitRenderer = relatedObject.GetComponentInChildren<LineRenderer>(true);
        // The material is cloned so the per-hive shader values set later do not reach other rings
        // that use the prefab material. _OnDestroy destroys this copy.
        this.orbitMat = Instantiate(this.orbitRenderer.sharedMaterial);
        this.orbitRenderer.sharedMaterial = this.orbitMat;
        if (this.orbitRenderer.positionCount != 60)
        {
            this.orbitRenderer.positionCount = 60;
        }
        for (int i = 0; i < 60; i++)
        {
            // Each step is 6 degrees converted to radians, so 60 points cover a full circle; i =
            // 15 gives 90 degrees, the point (0, 0, 1). The circle has radius 1, and the transform
            // scales it to the orbit.
            float num2 = (float)i * 0.017453292f * 6f;
            Vector3 position = new Vector3(Mathf.Cos(num2), 0f, Mathf.Sin(num2));
            this.orbitRenderer.SetPosition(i, position);
        }
    }
    protected override bool _OnInit()
    {
        // If data is not a hive, init fails and the ring keeps its unit size.
        this.hive = (this.data as EnemyDFHiveSystem);
        if (this.hive == null)
        {
            return false;
        }
        this.orbitRenderer.widthMultiplier = 0.7f * this.hive.starData.orbitScaler;
        // The unit circle is scaled by orbitRadius times 10, and _Radius gets the same value; an
        // orbit radius of 2 gives a scale of 20 and a _Radius of 20.
        this.orbitRenderer.transform.localScale = Vector3.one * (float)(this.hive.hiveAstroOrbit.orbitRadius * 10.0);
        this.orbitMat.SetFloat("_Radius", this.hive.hiveAstroOrbit.orbitRadius * 10f);
        this.orbitMat.SetInt("_Stencil", this.hive.hiveOrbitIndex + 108);
        return true;
    }
    protected override void _OnDestroy()
    {
        UnityEngine.Object.Destroy(this.relatedObject);
        UnityEngine.Object.Destroy(this.orbitMat);
    }
    protected override void _OnFree()
    {
        this.hive = null;
    }
    protected override void _OnRegEvent()
    {
    }
    protected override void _OnUnregEvent()
    {
    }
    protected override void _OnOpen()
    {
        this.relatedObject.SetActive(true);
    }
    protected override void _OnClose()
    {
        this.relatedObject.SetActive(false);
    }
    protected override void _OnUpdate()
    {
    }
    protected override void _OnLateUpdate()
    {
        Vector3 localPosition = Vector3.zero;
        // The ring is centred on the hive's star, offset from the starmap view target and
        // multiplied by 0.00025 into view space.
        localPosition = (Vector3)((this.hive.starData.uPosition - starmap.viewTargetUPos) * 0.00025);
        // The orbit tilt is combined with the current orbit phase, negated around Y.
        Quaternion localRotation = this.hive.hiveAstroOrbit.orbitRotation * Quaternion.Euler(0f, -this.hive.hiveAstroOrbit.runtimeOrbitPhase, 0f);
        this.orbitRenderer.transform.localPosition = localPosition;
        this.orbitRenderer.transform.localRotation = localRotation;
        // _Multiplier is 0 while the hive is empty and 1 otherwise.
        this.orbitMat.SetFloat("_Multiplier", this.hive.isEmpty ? 0 : 1);
        // The shader also gets the same position and rotation that were just set on the transform,
        // packed as vectors.
        this.orbitMat.SetVector("_Position", new Vector4(localPosition.x, localPosition.y, localPosition.z, 1f));
        this.orbitMat.SetVector("_Rotation", new Vector4(localRotation.x, localRotation.y, localRotation.z, localRotation.w));
    }
}
