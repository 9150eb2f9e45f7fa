/*
 * Previews trails as LineRenderer curves between the local star's planets and its hives. Setting
 * generateGizmos runs CreatGizmos once, which destroys the earlier lines. For each non-gas planet
 * and each hive in the star's sibling chain, it then draws trailCnt cubic Bezier curves.
 * CalTrailPositions samples each curve into one shared 1000-point buffer, shifted by the starmap
 * view target and scaled down, and advances the random seed so every trail differs.
 */
using System.Collections.Generic;
using UnityEngine;

public class TestDFCarrier : MonoBehaviour
{
    public int trailCnt = 3;
    public float param0 = 25000f;
    public float param1 = 10000f;
    public bool startFromPlanet = false;
    public bool generateGizmos = false;
    public LineRenderer gizmoPrefab;
    private int rseed = 239858204;
    private List<GameObject> trialGizmos;
    private Vector3[] _tmp_positions = new Vector3[1000];

    // Update is called once per frame
    void Update()
    {
        if (generateGizmos)
        {
            CreatGizmos();
            generateGizmos = false;
        }
    }

    public void CreatGizmos()
    {
        if (trialGizmos != null)
        {
            foreach (var o in trialGizmos)
            {
                Destroy(o);
            }
            trialGizmos.Clear();
        }
        else
        {
            trialGizmos = new List<GameObject>();
        }

        GameData gd = GameMain.data;
        var localStar = gd.localStar;
        var ss = gd.spaceSector;
        if (localStar != null)
        {
            EnemyDFHiveSystem firstHive = ss.dfHives[localStar.index];
            for (int i = 0; i < localStar.planetCount; i++)
            {
                PlanetData planet = localStar.planets[i];
                ref AstroData planetPose = ref ss.galaxyAstros[planet.astroId];
                if (planet != null && planet.type != EPlanetType.Gas)
                {
                    for (EnemyDFHiveSystem hive = firstHive; hive != null; hive = hive.nextSibling)
                    {
                        int n = this.trailCnt;
                        while (n > 0)
                        {
                            // Hive poses come from ss.astros at hiveAstroId minus 1000000; planet
                            // poses come from galaxyAstros by astroId.
                            ref AstroData hivePose = ref ss.astros[hive.hiveAstroId - 1000000];
                            LineRenderer gizmo = Instantiate(gizmoPrefab, GameGizmo.gizmoGroup);
                            gizmo.positionCount = 1000;
                            // The shared buffer is overwritten by each call, so SetPositions must
                            // copy it before the next trail is computed.
                            this.CalTrailPositions(ref planetPose, ref hivePose);
                            gizmo.SetPositions(_tmp_positions);
                            n -= 1;
                            trialGizmos.Add(gizmo.gameObject);
                        }
                    }
                }
            }
        }
    }

    public void CalTrailPositions(ref AstroData planetPose, ref AstroData hivePose)
    {
        if (_tmp_positions == null)
            _tmp_positions = new Vector3[1000];
        else
            System.Array.Clear(_tmp_positions, 0, _tmp_positions.Length);

        // Points are taken relative to the starmap view target and scaled by 0.00025, so the lines
        // lie around that target at 1/4000 scale.
        VectorLF3 o = UIRoot.instance.uiGame.starmap.viewTargetUPos;
        VectorLF3 p0;
        VectorLF3 p1;
        VectorLF3 p2;
        VectorLF3 p3;
        if (this.startFromPlanet)
        {
            // From the planet, p1 pushes off in a random direction by param0, and p2 sits param1
            // behind the hive along its motion from uPos to uPosNext, so the curve arrives heading
            // the way the hive moves.
            VectorLF3 nor = (hivePose.uPosNext - hivePose.uPos).normalized;
            p0 = planetPose.uPos;
            p3 = hivePose.uPos;
            p1 = p0 + RandomTable.SphericNormal(ref this.rseed, 1) * param0;
            p2 = p3 - nor * param1;
        }
        else
        {
            VectorLF3 nor = (planetPose.uPosNext - planetPose.uPos).normalized;
            // From the hive, the start handle is a point in the hive's own frame, param0 out along
            // z and 246 down, turned about y by a random multiple of 60 degrees.
            Vector3 dir = Quaternion.Euler(0, RandomTable.Integer(ref this.rseed, 5) * 60f, 0) * new Vector3(0, -246, param0);
            p0 = hivePose.uPos;
            p3 = planetPose.uPos;
            GameMain.data.spaceSector.TransformFromAstro(hivePose.id, out p1, dir);
            p2 = p3 - nor * param1;
        }
        // t runs from 0 to 0.999 in 1000 steps, so the last point lies just short of p3.
        double t = 0, dt = 0.001;
        for (int i = 0; i < 1000; i++)
        {
            this._tmp_positions[i] = ((cubic_bezier(t, ref p0, ref p1, ref p2, ref p3) - o) * 0.00025).ToVector3();
            t += dt;
        }
    }

    /// <summary>
    /// 三次贝塞尔曲线
    /// </summary>
    /// <param name="t">归一化时间</param>
    /// <param name="p0">起点</param>
    /// <param name="p1">控制点</param>
    /// <param name="p2">控制点</param>
    /// <param name="p3">终点</param>
    /// <returns></returns>
    private VectorLF3 cubic_bezier(double t, ref VectorLF3 p0, ref VectorLF3 p1, ref VectorLF3 p2, ref VectorLF3 p3)
    {
        // Bernstein form: at t = 0.5 the weights of p0 to p3 are 0.125, 0.375, 0.375 and 0.125.
        double ti = 1 - t;
        return p0 * ti * ti * ti + p1 * 3 * ti * ti * t + p2 * 3 * ti * t * t + p3 * t * t * t;
    }
}
