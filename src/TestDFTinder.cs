/*
 * Mirrors or overrides the tinder-building state of one hive, chosen by hiveAstroId, through
 * inspector fields. Each frame, if the hive exists and is realized, the code works on its core at
 * slot 1 and on the builder of tinder slot 1. With modify set, the inspector values are written
 * into the core's tinder-build settings and that tinder builder, and the core's own builder is
 * refilled to maximum matter and energy. Otherwise the same fields are copied back from the game.
 * Ticks, build progress, tinder id and idle tinder data are copied out in both cases.
 */
using UnityEngine;

public class TestDFTinder : MonoBehaviour
{
    public int hiveAstroId;
    public int ticks;
    public int buildTinderSp;
    public int buildTinderCount;
    public int tinderId;
    public int idleTinderCount;
    public int[] idleTinderIds;
    /// <summary>
    /// Picks the sync direction each frame: true writes the fields below into the hive, false reads
    /// them from it.
    /// </summary>
    public bool modify;

    public int buildTinderSpMatter;
    public int buildTinderSpEnergy;
    public int buildTinderSpMax;
    public int buildTinderTriggerMinTick;
    public int buildTinderTriggerKeyTick;
    public float buildTinderTriggerProbability;

    public int tinderMatter;
    public int tinderMatterMax;
    public int tinderEnergy;
    public int tinderEnergyMax;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        var gameData = GameMain.data;
        // spaceSector is read with ?. before gameData is checked, so a null gameData just returns.
        var spaceSector = gameData?.spaceSector;
        if (gameData == null)
        {
            return;
        }
        var player = gameData.mainPlayer;
        if (spaceSector != null)
        {
            EnemyDFHiveSystem hiveSystem = spaceSector.GetHiveByAstroId(this.hiveAstroId);
            if (hiveSystem != null && hiveSystem.realized)
            {
                // Only core slot 1 and tinder slot 1 are used; the ref lets the writes below
                // change the pool entry itself.
                ref DFSCoreComponent core = ref hiveSystem.cores.buffer[1];
                if (this.modify)
                {
                    core.buildTinderSpMatter = this.buildTinderSpMatter;
                    core.buildTinderSpEnergy = this.buildTinderSpEnergy;
                    core.buildTinderSpMax = this.buildTinderSpMax;
                    core.buildTinderTriggerMinTick = this.buildTinderTriggerMinTick;
                    core.buildTinderTriggerKeyTick = this.buildTinderTriggerKeyTick;
                    core.buildTinderTriggerProbability = this.buildTinderTriggerProbability;

                    // Refilling the core's builder every frame holds its matter and energy at
                    // maximum while modify is on.
                    hiveSystem.builders.buffer[core.builderId].matter = hiveSystem.builders.buffer[core.builderId].maxMatter;
                    hiveSystem.builders.buffer[core.builderId].energy = hiveSystem.builders.buffer[core.builderId].maxEnergy;

                    int tinderBuilderId = hiveSystem.tinders.buffer[1].builderId;
                    // With builderId 0, the tinder builder is skipped in both directions and the
                    // tinder fields keep their last values.
                    if (tinderBuilderId > 0)
                    {
                        hiveSystem.builders.buffer[tinderBuilderId].matter = this.tinderMatter;
                        hiveSystem.builders.buffer[tinderBuilderId].maxMatter = this.tinderMatterMax;
                        hiveSystem.builders.buffer[tinderBuilderId].energy = this.tinderEnergy;
                        hiveSystem.builders.buffer[tinderBuilderId].maxEnergy = this.tinderEnergyMax;
                    }
                }
                else
                {
                    this.buildTinderSpMatter = core.buildTinderSpMatter;
                    this.buildTinderSpEnergy = core.buildTinderSpEnergy;
                    this.buildTinderSpMax = core.buildTinderSpMax;
                    this.buildTinderTriggerMinTick = core.buildTinderTriggerMinTick;
                    this.buildTinderTriggerKeyTick = core.buildTinderTriggerKeyTick;
                    this.buildTinderTriggerProbability = core.buildTinderTriggerProbability;

                    int tinderBuilderId = hiveSystem.tinders.buffer[1].builderId;
                    if (tinderBuilderId > 0)
                    {
                        this.tinderMatter = hiveSystem.builders.buffer[tinderBuilderId].matter;
                        this.tinderMatterMax = hiveSystem.builders.buffer[tinderBuilderId].maxMatter;
                        this.tinderEnergy = hiveSystem.builders.buffer[tinderBuilderId].energy;
                        this.tinderEnergyMax = hiveSystem.builders.buffer[tinderBuilderId].maxEnergy;
                    }
                }
                this.ticks = hiveSystem.ticks;
                this.buildTinderSp = core.buildTinderSp;
                this.buildTinderCount = core.buildTinderCount;
                this.tinderId = hiveSystem.tinders.buffer[1].enemyId;
                this.idleTinderCount = hiveSystem.idleTinderCount;
                this.idleTinderIds = hiveSystem.idleTinderIds;
            }
        }
    }
}
