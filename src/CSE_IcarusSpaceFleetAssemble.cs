/*
 * Runs a space cutscene with an animated Icarus at the origin, a set of warships that slide
 * forward as the cutscene progresses, and static fleet groups built from a ten-slot formation.
 * CreateFleet spawns model-only crafts and records their indices in craftList, dynamic warships
 * first; _OnUpdate depends on that order to move entry i with dynamicWarships[i]. _OnClose
 * restores relay and carrier rendering, hides Icarus and removes every recorded craft.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public class CSE_IcarusSpaceFleetAssemble : CutsceneExecutor
{

	/// <summary>
	/// Ten offsets around each fleet transform: six spread along x and four along y; the first two
	/// slots use model 5112 and the rest 5111.
	/// </summary>
	VectorLF3[] formation = new VectorLF3[]
{
        new VectorLF3(-40, 0, 0),
        new VectorLF3(40, 0, 0),
        new VectorLF3(150, 0, 0),
        new VectorLF3(100, 0, 0),
        new VectorLF3(-150, 0, 0),
        new VectorLF3(-100, 0, 0),
        
		new VectorLF3(0, 30, 0),
		new VectorLF3(0, 70, 0),
        new VectorLF3(0, -70, 0),
        new VectorLF3(0, -30, 0),
};
    
	[Header("Others")]
    public GameObject icarus;
    public AnimationClip animClip;
    public SampleAnimation icarusAnim;
    public ParticleSystem[] flames;
	public Transform[] fleets;
	public Transform[] dynamicWarships;
    /// <summary>
    /// Distance each dynamic warship travels along z over the whole cutscene; it needs an entry for
    /// every dynamicWarships element.
    /// </summary>
    public float[] pathLengths;
	
    private SpaceSector sector;
    private StarData star;
    private PlanetData planet;
    private EnemyDFHiveSystem hive;

    private List<int> craftList;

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
        UpdateCameraPose();
        this.sector = this.director.sector;
        this.star = this.director.localStar;
        this.planet = this.director.localPlanet;
        this.hive = this.director.hive;
        
        this.director.SetPlanetModelState(false);
        this.director.SetFactoryModelState(false);
        this.director.SetSpaceModelState(true);
        this.director.SetRenderShipTrash(false, false);
        
        this.sector.model.gpuiManager.disableRelays = true;
        this.sector.model.disableCarriers = true;
        
        icarus.SetActive(true);
        // Icarus is placed at the origin with no rotation and its animation restarted from time 0.
        icarus.transform.position = Vector3.zero;
        icarus.transform.rotation = Quaternion.identity;
        icarusAnim.animClip = animClip;
        icarusAnim.time = 0;
        icarusAnim.speed = 1;
        foreach (var particleSystem in flames)
        {
            particleSystem.Play();
        }

        CreateFleet();

        this.director.ForceRenderSpace();
    }

    protected override void _OnClose()
    {
        base._OnClose();
        this.director.SetRenderShipTrash(true, false);
        this.sector.model.gpuiManager.disableRelays = false;
        this.sector.model.disableCarriers = false;
        icarus.SetActive(false);
        RemoveFleet();
    }

    protected override void _OnUpdate()
    {
        // The first dynamicWarships.Length entries of craftList are the dynamic warships, so entry
        // i belongs to dynamicWarships[i].
        for (int i = 0; i < this.dynamicWarships.Length; i++)
        {
            ref var craft = ref this.sector.craftPool[this.craftList[i]];
            // z moves by pathLengths[i] × progress from the transform's position; a length of 200
            // at progress 0.5 adds 100.
            craft.pos = new VectorLF3(this.dynamicWarships[i].position.x, this.dynamicWarships[i].position.y, this.dynamicWarships[i].position.z + this.pathLengths[i] * this.progress);   
            director.RefreshSpaceCraftGUPInst(ref craft);
        }
        base._OnUpdate();
        
        
    }

    protected override void _OnLateUpdate()
    {
        base._OnLateUpdate();
    }
    
    
    public void CreateFleet()
    {
        if (craftList == null)
        {
            craftList = new List<int>();
        }

        craftList.Clear();

        // Dynamic warships are spawned first so their indices occupy the start of craftList; the
        // first five use model 5111 and the rest 5112.
        for (int i = 0; i < this.dynamicWarships.Length; i++)
        {
            var index = this.director.CreateCraftWithModelOnly(i >= 5 ? 5112 : 5111, this.planet.astroId, 0, 0, EPrototype.Fleet, this.dynamicWarships[i].position, Quaternion.identity, Vector3.zero);
            this.director.RefreshSpaceCraftGUPInst(ref this.sector.craftPool[index]);
            this.sector.craftAnimPool[index].time = 1;
            craftList.Add(index);
        }
        
        // Each fleet transform gets all ten formation slots, so total crafts are
        // dynamicWarships.Length + fleets.Length × 10.
        for (int i = 0; i < this.fleets.Length; i++)
        {
            VectorLF3 localPosition = this.fleets[i].position;
            for (int j = 0; j < this.formation.Length; j++)
            {
                var offset = this.formation[j];
                var index = this.director.CreateCraftWithModelOnly(j < 2 ? 5112 : 5111, this.planet.astroId, 0, 0, EPrototype.Fleet, localPosition + offset, Quaternion.identity, Vector3.zero);
                this.director.RefreshSpaceCraftGUPInst(ref this.sector.craftPool[index]);
                this.sector.craftAnimPool[index].time = 1;
                craftList.Add(index);

            }
        }
    }
    
    public void RemoveFleet()
    {
        if (craftList == null)
        {
            return;
        }

        // Removes every recorded craft from the sector; clearing afterwards keeps a second call
        // from repeating the removals.
        foreach (var index in this.craftList)
        {
            sector.RemoveCraftFinal(index);
        }
        
        craftList.Clear();
    }
    
}
