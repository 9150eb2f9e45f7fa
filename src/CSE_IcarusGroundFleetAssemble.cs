/*
 * Runs a ground cutscene in which an animated Icarus model flies along one Bezier path while a
 * formation of model-only fleet crafts follows another. _OnOpen turns on planet, factory and space
 * rendering, starts Icarus's animation and flames, and spawns the crafts around Icarus's pose;
 * each update then moves Icarus, re-places every craft relative to the craft path, and updates the
 * camera. craftList links creation, per-frame placement and removal in _OnClose.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public class CSE_IcarusGroundFleetAssemble : CutsceneExecutor
{

    [Header("Others")] 
    public GameObject icarus;
    public AnimationClip animClip;
    
    public SampleAnimation icarusAnim;
    public ParticleSystem[] flames;

    public NGPT.BezierPath icarusPath;
    public AnimationCurve icarusMovementCurve;
    public float icarusPathLength;
    
    public NGPT.BezierPath craftPath;
    public AnimationCurve craftMovementCurve;
    public float craftPathLength;
    
    /// <summary>
    /// Formation grid spacing: each module's crafts sit in rows of six, formWidth apart sideways
    /// and formLength apart along the forward direction, lifted by formHeight and shifted by
    /// formOffset.
    /// </summary>
    public float formHeight;
    public float formWidth = 3;
    public float formLength = 5;

    public float zOffset;

    /// <summary>
    /// Vertical bobbing in UpdateUnits: amp is the height, frequency the speed, and offset the
    /// per-port phase step in radians.
    /// </summary>
    public float frequency = 5;
    public int offset = 1;
    public float amp = 1;
    public Vector3 formOffset = Vector3.zero;
    
    private SpaceSector sector;
    private StarData star;
    private PlanetData planet;
    private PlanetFactory factory;

    /// <summary>
    /// Indices into factory.craftPool for every spawned craft; UpdateUnits and RemoveUnits both
    /// iterate it.
    /// </summary>
    public List<int> craftList;

    protected override void _OnCreate()
    {
        base._OnCreate();
    }

    protected override void _OnDestroy()
    {
        base._OnDestroy();
    }

    protected override bool _OnInit()
    {
        base._OnInit();
        return true;
    }

    protected override void _OnFree()
    {
        base._OnFree();
    }

    protected override void _OnOpen()
    {
        base._OnOpen();
        this.sector = this.director.sector;
        this.star = this.director.localStar;
        this.planet = this.director.localPlanet;
        this.factory = planet.factory;
        this.director.SetPlanetModelState(true);
        this.director.SetFactoryModelState(true);
        this.director.SetSpaceModelState(true);
        this.director.SetRenderShipTrash(false, false);

        // Path lengths are read from the paths here, replacing any inspector value, so a curve
        // value of 1 reaches the end of each path.
        icarusPathLength = icarusPath.length;
        craftPathLength = craftPath.length;

        UpdateIcarus();
        icarus.SetActive(true);
        icarusAnim.animClip = animClip;
        icarusAnim.time = 0;
        icarusAnim.speed = 1;
        foreach (var particleSystem in flames)
        {
            particleSystem.Play();
        }
        CreateUnits();
        UpdateCameraPose();
        director.ForceRenderFactory();
    }

    protected override void _OnClose()
    {
        RemoveUnits();
        icarus.SetActive(false);
        
        this.director.SetRenderShipTrash(true, false);
        base._OnClose();
    }

    protected override void _OnUpdate()
    {
        base._OnUpdate();
        UpdateIcarus();
        
        UpdateUnits();
        
        UpdateCameraPose();
    }

    private void FixedUpdate()
    {
    }

    protected override void _OnLateUpdate()
    {
        base._OnLateUpdate();
    }

    public void UpdateIcarus()
    {
        float method_ = this.icarusMovementCurve.Evaluate(this.progress) * this.icarusPathLength;
        NGPT.Path.Location locationByLength = this.icarusPath.GetLocationByLength(method_, -1, Space.World);
        Vector3 point = this.icarusPath.GetPoint(locationByLength, Space.Self);
        Vector3 tangent = this.icarusPath.GetTangent(locationByLength, Space.Self);
        // Uses the position itself as the up hint, so the model is oriented relative to the
        // direction from the frame's origin.
        Quaternion tarRotation = Quaternion.LookRotation(tangent, point);
        
        icarus.transform.position = point;
        icarus.transform.rotation = tarRotation;
    }

    public void UpdateUnits()
    {
        float method_ = this.craftMovementCurve.Evaluate(this.progress) * this.craftPathLength;
        NGPT.Path.Location locationByLength = this.craftPath.GetLocationByLength(method_, -1, Space.World);
        Vector3 point = this.craftPath.GetPoint(locationByLength, Space.Self);
        Vector3 tangent = this.craftPath.GetTangent(locationByLength, Space.Self);
        // Builds a frame from the path: forward is the tangent, up is the direction of the point,
        // right is their cross product.
        Quaternion cur = Quaternion.LookRotation(tangent, point).normalized;
        Vector3 forward = tangent;
        Vector3 up = point.normalized;
        Vector3 right = Vector3.Cross(forward, up).normalized;
        
        for (int i = 0; i < craftList.Count; i++)
        {
            ref var craft = ref factory.craftPool[craftList[i]];
            int owner = craft.owner;
            int port = craft.port;
            // craft.owner picks a moduleFleetPoses entry, rotated into the path frame and added to
            // the path point, giving the module's anchor.
            Vector3 offset = cur * GameMain.mainPlayer.mecha.groundCombatModule.moduleFleetPoses[owner].position + point;

            // Port picks a slot in the six-wide grid: port 7 gives column 1 and row 1, so it sits
            // one formWidth to the side and one formLength forward.
            int num6 = port % 6;
            int num7 = port / 6;
            float num8 = formOffset.x + (float)num6 * formWidth;
            // Each port's sine phase is shifted by port × offset, so neighbouring crafts bob out
            // of step.
            float num9 = formOffset.y + this.formHeight + this.amp * Mathf.Sin(Time.time * this.frequency + (float)port * this.offset);
            float num10 = formOffset.z + (float)num7 * this.formLength + this.zOffset * port % 2f;
            Vector3 up2 = offset + num8 * right + num9 * up + num10 * forward;
            craft.pos = up2;
            craft.rot = Quaternion.LookRotation(tangent, up2).normalized;
            this.director.RefreshGroundCraftGUPInst(ref craft, 0);
        }
    }

    public void CreateUnits()
    {
        if (craftList == null)
        {
            craftList = new List<int>();
        }

        craftList.Clear();
        var forward = Maths.Forward(icarus.transform.rotation);
        var up = icarus.transform.position.normalized;
        var right = Vector3.Cross(forward, up).normalized;
        for (int i = 0; i < 5; i++)
        {
            // Modules 0–1 use model 5101, 2–3 use 5102 and 4 uses 5103; five modules of twelve
            // crafts make 60 crafts.
            int modelIndex = i < 2 ? 5101 : i < 4 ? 5102 : 5103;
            // Module i is anchored at moduleFleetPoses[i + 3], placed in Icarus's current pose;
            // the same i + 3 is passed to CreateCraftWithModelOnly with slot j.
            var offset = icarus.transform.rotation * GameMain.mainPlayer.mecha.groundCombatModule.moduleFleetPoses[i + 3].position + icarus.transform.position;


            for (int j = 0; j < 12; j++)
            {
                int num6 = j % 6;
                int num7 = j / 6;
                float num8 = formOffset.x + (float)num6 * formWidth;
                float num9 = formOffset.y + this.formHeight;
                // Same grid as UpdateUnits without the sine bob, so crafts start in formation
                // around Icarus.
                float num10 = formOffset.z + (float)num7 * this.formLength;
                Vector3 spawnPos = offset + num8 * right + num9 * up + num10 * forward;
                int index = director.CreateCraftWithModelOnly(modelIndex, i + 3, j, EPrototype.Fleet, spawnPos, Quaternion.identity, Vector3.zero);
                ref var craft = ref factory.craftPool[index];
                // Sets the craft animation time to 1 and refreshes its render instance right after
                // creation.
                factory.craftAnimPool[index].time = 1;
                director.RefreshGroundCraftGUPInst(ref craft, 0);
                
                craftList.Add(index);

            }
        }
    }

    public void RemoveUnits()
    {
        if (craftList != null)
        {
            for (int i = 0; i < craftList.Count; i++)
            {
                // Removes each recorded craft from the factory and clears the list so the indices
                // are not reused.
                factory.RemoveCraftWithComponents(craftList[i]);
            }
        
            craftList.Clear();
        }
    }
}
