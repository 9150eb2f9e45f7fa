/*
 * Exposes the local planet's PlanetATField in the inspector each LateUpdate, applies a few debug
 * actions to it and benchmarks batched ray tests against it. When a game is running past the guide
 * and a local factory is loaded, it mirrors the field's material, mesh and energy values, runs the
 * ticked actions, optionally fires testRayCount rays and draws every stored ray result. With no
 * local factory, it clears the mirrored values. The static recalculation figures are copied on
 * every call, whatever the game state.
 */
using System;
using UnityEngine;

public class TestPlanetATField : MonoBehaviour
{
    private void Start()
    {
    }

    private void LateUpdate()
    {
        if (GameMain.data != null && !DSPGame.IsMenuDemo && GameMain.isRunning && GameMain.data.guideComplete)
        {
            if (GameMain.data.localLoadedPlanetFactory != null)
            {
                PlanetATField planetATField = GameMain.data.localLoadedPlanetFactory.planetATField;
                if (this.drawATFieldShape)
                {
                    planetATField.RenderDisplay();
                }
                this.planetATFieldMaterial = planetATField.displayMaterial;
                this.planetATFieldPhysicsMesh = planetATField.physicsMesh;
                // Unlike setColliderHot and set1TEnergy, this flag is not cleared, so the physics
                // shape is regenerated every frame while it stays ticked.
                if (this.forceGenerateATFieldPhysics)
                {
                    planetATField.UpdatePhysicsShape(false);
                }
                this.energy = planetATField.energy;
                this.energyMax = planetATField.energyMax;
                this.recoverCD = planetATField.recoverCD;
                this.rigidTime = planetATField.rigidTime;
                this.args = planetATField.physicsArgs;
                if (this.setColliderHot)
                {
                    // One-shot: the field is heated for setHotTicks, which defaults to 600, and
                    // the flag is cleared.
                    planetATField.SetColliderHot(setHotTicks);
                    this.setColliderHot = false;
                }
                this.colliderHotTicks = planetATField.colliderHotTicks;
                if (this.set1TEnergy)
                {
                    // Both current and maximum energy are set, so the field sits full at the new
                    // cap.
                    planetATField.energy = 1000000000000L;
                    planetATField.energyMax = 1000000000000L;
                    this.set1TEnergy = false;
                }
                if (testRayCount > 0)
                {
                    // The fixed seed makes the start points repeat every frame relative to the
                    // camera, while the end points move with Time.time.
                    System.Random rand = new System.Random(100);
                    Vector3[] beginPos = new Vector3[testRayCount];
                    Vector3[] endPos = new Vector3[testRayCount];
                    for (int i = 0; i < testRayCount; i++)
                    {
                        // Start points lie in camera space, with x from -20 to 20, y from 30 to 50
                        // and z from 40 to 60.
                        beginPos[i] = Camera.main.transform.TransformPoint((float)rand.NextDouble() * 40.0f - 20.0f, 30.0f + (float)rand.NextDouble() * 20.0f, 40.0f + (float)rand.NextDouble() * 20.0f);
                        // Each axis swings between -150 and 150 with its own frequency and a
                        // per-ray phase, so the rays fan out differently.
                        endPos[i].x = Mathf.Sin(Time.time * 1.27f + (float)i * 5.31f) * 150.0f;
                        endPos[i].y = Mathf.Sin(Time.time * 1.91f + (float)i * 2.27f) * 150.0f;
                        endPos[i].z = Mathf.Sin(Time.time * 0.83f + (float)i * 8.47f) * 150.0f;
                        if (this.testRayAttackPlayer)
                        {
                            // With testRayAttackPlayer set, every ray ends at the main player's
                            // position instead.
                            endPos[i] = GameMain.data.mainPlayer.position;
                        }
                    }
                    HighStopwatch highStopwatch = new HighStopwatch();
                    // The stopwatch spans BeginRayTests, every AddRaycastTest and EndRayTests, so
                    // each sample covers the whole batch.
                    highStopwatch.Begin();
                    planetATField.BeginRayTests(900);
                    for (int j = 0; j < testRayCount; j++)
                    {
                        // Test ids are j + 1, so the first ray has id 1.
                        planetATField.AddRaycastTest(ERayTestSkillType.spaceLaserSweep, j + 1, ref beginPos[j], ref endPos[j], 500.0f);
                    }
                    planetATField.EndRayTests();
                    double num = highStopwatch.duration * 1000000.0;
                    // A moving average that gives the new sample a weight of 0.2: an old value of
                    // 100 and a sample of 200 give 80 + 40 = 120.
                    this.testRaycastTimeCost = this.testRaycastTimeCost * 0.8 + num * 0.2;
                }
                else
                {
                    // With no rays requested, the average restarts from 0 the next time rays are
                    // fired.
                    this.testRaycastTimeCost = 0.0;
                }
                // Draws whatever rayTests holds up to rayTestCursor, whether or not this frame
                // added tests.
                for (int k = 0; k < planetATField.rayTestCursor; k++)
                {
                    PlanetATField.RayTest rayTest = planetATField.rayTests[k];
                    if (testRaysVisibleInScene)
                    {
                        Debug.DrawLine(rayTest.beginPos, rayTest.endPos, Color.yellow);
                        // A testState above 1.5 draws red, above 0.5 draws green, and anything
                        // else draws gray, each with its end normal.
                        if (rayTest.testState > 1.5f)
                        {
                            DebugUtils.DebugDrawPoint(rayTest.endPos, 0.5f, Color.red);
                            Debug.DrawRay(rayTest.endPos, rayTest.endNormal * 2.5f, Color.red);
                        }
                        else if (rayTest.testState > 0.5f)
                        {
                            DebugUtils.DebugDrawPoint(rayTest.endPos, 0.5f, Color.green);
                            Debug.DrawRay(rayTest.endPos, rayTest.endNormal * 2.5f, Color.green);
                        }
                        else
                        {
                            DebugUtils.DebugDrawPoint(rayTest.endPos, 0.5f, Color.gray);
                            Debug.DrawRay(rayTest.endPos, rayTest.endNormal * 2.5f, Color.gray);
                        }
                    }
                }
            }
            else
            {
                this.planetATFieldMaterial = null;
                this.planetATFieldPhysicsMesh = null;
                this.energy = (this.energyMax = 0L);
                this.recoverCD = 0;
                this.rigidTime = 0;
                // args is replaced only when it is non-empty, so a null or empty array is left as
                // is rather than reallocated each frame.
                if (this.args != null && this.args.Length != 0)
                {
                    this.args = new uint[0];
                }
                this.colliderHotTicks = 0;
            }
        }
        this.recalculateCounter = PlanetATField.recalculateCounter;
        // These two costs are scaled by 1000, while the ray sample above is scaled by 1000000.
        this.recalculateTimeCost = PlanetATField.recalculateTimeCost * 1000.0;
        this.recalculateAverageTimeCost = PlanetATField.recalculateAverageTimeCost * 1000.0;
    }

    public bool drawATFieldShape;

    public bool forceGenerateATFieldPhysics;

    public Material planetATFieldMaterial;

    public Mesh planetATFieldPhysicsMesh;

    public long energy;

    public long energyMax;

    public int recoverCD;

    public int rigidTime;

    public uint[] args;

    public bool setColliderHot;

    public int setHotTicks = 600;

    public int colliderHotTicks;

    public int testRayCount;

    public double testRaycastTimeCost;

    public bool testRayAttackPlayer;

    public bool testRaysVisibleInScene = true;

    public int testRayHitCounter;

    public bool set1TEnergy;

    public int recalculateCounter;

    public int recalculatePhysCounter;

    public double recalculateTimeCost;

    public double recalculateAverageTimeCost;
}
