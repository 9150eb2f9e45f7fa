/*
 * Component for a capsule spawned as a child of the player, tracked through a single static
 * instance. CreateInstance instantiates the prefab, records the player and landing target, and
 * gives the renderers a private material copy. Awake registers the instance, binds the landing
 * animation state and starts every particle system. Each LateUpdate copies the player model's
 * local pose and feeds altitude and world position to the material.
 */
using System;
using UnityEngine;

public class SpaceCapsule : MonoBehaviour
{
    public static SpaceCapsule instance { get; private set; }

    public float animTime
    {
        get
        {
            return this.landanim.time;
        }
        set
        {
            this.landanim.time = value;
        }
    }

    public static SpaceCapsule CreateInstance(Player player, PlanetData targetPlanet, Vector3 targetPos)
    {
        // For an active prefab, Awake runs inside Instantiate, so instance is set before the
        // fields below are assigned.
        SpaceCapsule spaceCapsule = UnityEngine.Object.Instantiate<SpaceCapsule>(Configs.builtin.spaceCapsulePrefab, player.transform);
        spaceCapsule.player = player;
        spaceCapsule.targetPlanet = targetPlanet;
        spaceCapsule.targetPos = targetPos;
        // Each capsule gets its own material, so the values set in LateUpdate do not touch the
        // prefab asset. DestroyInstance destroys this copy.
        spaceCapsule.inst_capsuleMaterial = UnityEngine.Object.Instantiate<Material>(spaceCapsule.capsuleMaterial);
        foreach (Renderer renderer in spaceCapsule.capsuleRenderers)
        {
            renderer.sharedMaterial = spaceCapsule.inst_capsuleMaterial;
        }
        return spaceCapsule;
    }

    public static void DestroyInstance()
    {
        // Destroying the GameObject also runs OnDestroy, which clears instance as well.
        if (SpaceCapsule.instance != null)
        {
            UnityEngine.Object.Destroy(SpaceCapsule.instance.inst_capsuleMaterial);
            UnityEngine.Object.Destroy(SpaceCapsule.instance.gameObject);
            SpaceCapsule.instance = null;
        }
    }

    private void Awake()
    {
        SpaceCapsule.instance = this;
        this.landanim = this.anim["space-capsule"];
        foreach (ParticleSystem particleSystem in this.particlesSmall)
        {
            particleSystem.Play();
        }
        foreach (ParticleSystem particleSystem2 in this.particlesBig)
        {
            particleSystem2.Play();
        }
    }

    private void OnDestroy()
    {
        SpaceCapsule.instance = null;
    }

    private void LateUpdate()
    {
        Transform model = this.player.controller.model;
        base.transform.localPosition = model.localPosition;
        base.transform.localRotation = model.localRotation;
        // Altitude is the distance from the world origin minus 201, capped at 1000; values below
        // −100 are also mapped to 1000. For example, 150 from the origin gives −51, which is kept.
        float altitude = base.transform.position.magnitude - 201f;
        if (altitude < -100f)
        {
            altitude = 1000f;
        }
        if (altitude > 1000f)
        {
            altitude = 1000f;
        }
        foreach (Renderer renderer in this.capsuleRenderers)
        {
            renderer.sharedMaterial.SetFloat("_Altitude", altitude);
            renderer.sharedMaterial.SetVector("_LocalPos", base.transform.position);
        }
    }

    [NonSerialized]
    public Player player;

    [NonSerialized]
    public PlanetData targetPlanet;

    [NonSerialized]
    public Vector3 targetPos;

    public ParticleSystem[] particlesSmall;

    public ParticleSystem[] particlesBig;

    public AnimationCurve speedOverCurveTime;

    public AnimationCurve lerpOverArriveTime;

    public AnimationCurve heightOverArriveLerp;

    public Animation anim;

    public AnimationState landanim;

    public Renderer[] capsuleRenderers;

    public Material capsuleMaterial;

    private Material inst_capsuleMaterial;
}
