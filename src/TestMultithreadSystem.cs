/*
 * Benchmarks MultithreadSystem against a plain loop by integrating four independent arrays of test
 * physics objects, each with its own time step, and drawing a sample of each around its own
 * center. Update creates or frees the system to follow enableMultithreadSystem and pushes a new
 * thread-count setting on request. While the system exists, FixedUpdate runs each group's update.
 * That update rebuilds the group's array whenever its count changes, then either prepares,
 * schedules and completes a job or calls InternalUpdate on every object. Drawing runs whether or
 * not the system exists.
 */
using System;
using UnityEngine;
using UnityEngine.Jobs;

// multithread阵列测试
public class TestMultithreadSystem : MonoBehaviour
{
    public MultithreadSystem multithreadSystem;
    public bool enableMultithreadSystem;

    /// <summary>
    /// This is the upper bound for random re-counts: a re-count draws a value from 0 to
    /// maxMissionCnt - 1.
    /// </summary>
    [Range(1, 300000)]
    public int maxMissionCnt = 200000;

    /// <summary>
    /// This is the target number of drawn objects per group; DrawPhyObj strides through larger
    /// arrays to stay near it.
    /// </summary>
    [Range(1, 10000)]
    public int showEachObjCnt = 1000;

    [Header("Inserter")]
    public Vector3 firstCenter = new Vector3(-50, 0, -50);
    public int firstPhyObjsCnt = 50000;
    /// <summary>
    /// InitPhyObjs rebuilds this array whenever it is null or its length differs from
    /// firstPhyObjsCnt, and the old positions are discarded; the other three groups work the same
    /// way.
    /// </summary>
    public MultithreadTestPhysicsObject[] firstPhyObjs;
    public bool isFirstExecuting;
    /// <summary>
    /// One-shot flag: the next update replaces firstPhyObjsCnt with a random count and then clears
    /// the flag.
    /// </summary>
    public bool isReRanddomFirstPhyObjsCnt;

    [Header("Ship")]
    public Vector3 secondCenter = new Vector3(50, 0, -50);
    public int secondPhyObjsCnt = 50000;
    public MultithreadTestPhysicsObject[] secondPhyObjs;
    public bool isSecondExecuting;
    public bool isReRanddomSecondPhyObjsCnt;

    [Header("Assembler")]
    public Vector3 thirdCenter = new Vector3(-50, 0, 50);
    public int thirdPhyObjsCnt = 50000;
    public MultithreadTestPhysicsObject[] thirdPhyObjs;
    public bool isThirdExecuting;
    public bool isReRanddomThirdPhyObjsCnt;

    [Header("Trash")]
    public Vector3 fourthCenter = new Vector3(50, 0, 50);
    public int fourthPhyObjsCnt = 50000;
    public MultithreadTestPhysicsObject[] fourthPhyObjs;
    public bool isFourthExecuting;
    public bool isReRanddomFourthPhyObjsCnt;

    public MultithreadCount multithreadSetting;
    /// <summary>
    /// One-shot flag: Update copies multithreadSetting into the static thread-count setting and
    /// then clears the flag.
    /// </summary>
    public bool applyNewSetting;

    // Start is called before the first frame update
    void Start()
    {

    }

    private void OnDestroy()
    {
        DestroyMultithreadSystem();
    }

    // Update is called once per frame
    void Update()
    {
        // This runs every frame, but creating and destroying do nothing when the system is already
        // in the wanted state, so toggling the checkbox is enough.
        if (enableMultithreadSystem)
        {
            CreateMultithreadSystem();
        }
        else
        {
            DestroyMultithreadSystem();
        }

        if (this.applyNewSetting)
        {
            // The setting is static, so it is stored even when no system exists; a live system
            // also gets ResetUsedThreadCnt.
            MultithreadSystem.usedThreadCntSetting = (int)multithreadSetting;
            if (multithreadSystem != null)
            {
                multithreadSystem.ResetUsedThreadCnt();
            }
            this.applyNewSetting = false;
        }
    }

    private void FixedUpdate()
    {
        // The four group updates dereference multithreadSystem, so they run only while it exists.
        if (this.multithreadSystem != null)
        {
            FirstPhyObjsUpdate();
            SecondPhyObjsUpdate();
            ThirdPhyObjsUpdate();
            FourthPhyObjsUpdate();
        }

        // Each group is drawn offset by its own center in its own colour, and DrawPhyObj skips
        // null arrays, so groups that never ran are not drawn.
        DrawPhyObj(firstPhyObjs, firstCenter, Color.blue);
        DrawPhyObj(secondPhyObjs, secondCenter, Color.red);
        DrawPhyObj(thirdPhyObjs, thirdCenter, Color.yellow);
        DrawPhyObj(fourthPhyObjs, fourthCenter, new Color(0.5f, 0, 0.5f));
    }

    private void CreateMultithreadSystem()
    {
        if (this.multithreadSystem == null)
        {
            this.multithreadSystem = new MultithreadSystem();
            // DestroyMultithreadSystem calls Free before dropping the reference, and OnDestroy
            // goes through the same path.
            multithreadSystem.Init();
        }
    }

    private void DestroyMultithreadSystem()
    {
        if (this.multithreadSystem != null)
        {
            multithreadSystem.Free();
            this.multithreadSystem = null;
        }
    }
    
    public void FirstPhyObjsUpdate()
    {
        if(isReRanddomFirstPhyObjsCnt)
        {
            // Seeding with the frame count makes groups re-counted in the same frame start from
            // the same seed.
            DotNet35Random rand = new DotNet35Random(Time.frameCount);
            // For example, if Next returns 1234567 and maxMissionCnt is 200000, the group gets
            // 1234567 % 200000 = 34567 objects; a result of 0 yields an empty array.
            this.firstPhyObjsCnt = Math.Abs(rand.Next()) % this.maxMissionCnt;
            isReRanddomFirstPhyObjsCnt = false;
        }
        if (isFirstExecuting)
        {
            if (firstPhyObjs == null)
            {
                firstPhyObjs = InitPhyObjs(firstPhyObjsCnt, GetRandomSize());
            }
            // Changing the count, by hand or by a re-count, reallocates the array with fresh
            // random positions and a new spread.
            if (firstPhyObjs.Length != firstPhyObjsCnt)
            {
                firstPhyObjs = InitPhyObjs(firstPhyObjsCnt, GetRandomSize());
            }
            if (multithreadSystem.multithreadSystemEnable)
            {
                // Prepare, Schedule and Complete are called back to back for each group, so no
                // group's scheduling spans another group's update.
                multithreadSystem.PrepareFirstPhyObjsData(firstPhyObjs, 0.01f);
                multithreadSystem.Schedule();
                multithreadSystem.Complete();
            }
            else
            {
                // Without the system enabled, each object is integrated on this thread with the
                // same 0.01 step.
                for (int i = 0; i < firstPhyObjs.Length; i++)
                {
                    firstPhyObjs[i].InternalUpdate(0.01f);
                }
            }
        }
    }
    
    public void SecondPhyObjsUpdate()
    {
        if(isReRanddomSecondPhyObjsCnt)
        {
            DotNet35Random rand = new DotNet35Random(Time.frameCount);
            this.secondPhyObjsCnt = Math.Abs(rand.Next()) % this.maxMissionCnt;
            isReRanddomSecondPhyObjsCnt = false;
        }
        if (isSecondExecuting)
        {
            if (secondPhyObjs == null)
            {
                secondPhyObjs = InitPhyObjs(secondPhyObjsCnt, GetRandomSize());
            }
            if (secondPhyObjs.Length != secondPhyObjsCnt)
            {
                secondPhyObjs = InitPhyObjs(secondPhyObjsCnt, GetRandomSize());
            }
            if (multithreadSystem.multithreadSystemEnable)
            {
                // This group steps by 0.02, twice the first group's step; the third and fourth
                // groups use 0.04 and 0.08.
                multithreadSystem.PrepareSecondPhyObjsData(secondPhyObjs, 0.02f);
                multithreadSystem.Schedule();
                multithreadSystem.Complete();
            }
            else
            {
                for (int i = 0; i < secondPhyObjs.Length; i++)
                {
                    secondPhyObjs[i].InternalUpdate(0.02f);
                }
            }
        }
    }

    public void ThirdPhyObjsUpdate()
    {
        if(isReRanddomThirdPhyObjsCnt)
        {
            DotNet35Random rand = new DotNet35Random(Time.frameCount);
            this.thirdPhyObjsCnt = Math.Abs(rand.Next()) % this.maxMissionCnt;
            isReRanddomThirdPhyObjsCnt = false;
        }
        if (isThirdExecuting)
        {
            if (thirdPhyObjs == null)
            {
                thirdPhyObjs = InitPhyObjs(thirdPhyObjsCnt, GetRandomSize());
            }
            if (thirdPhyObjs.Length != thirdPhyObjsCnt)
            {
                thirdPhyObjs = InitPhyObjs(thirdPhyObjsCnt, GetRandomSize());
            }
            if (multithreadSystem.multithreadSystemEnable)
            {
                multithreadSystem.PrepareThirdPhyObjsData(thirdPhyObjs, 0.04f);
                multithreadSystem.Schedule();
                multithreadSystem.Complete();
            }
            else
            {
                for (int i = 0; i < thirdPhyObjs.Length; i++)
                {
                    thirdPhyObjs[i].InternalUpdate(0.04f);
                }
            }
        }
    }
    
    public void FourthPhyObjsUpdate()
    {
        if(isReRanddomFourthPhyObjsCnt)
        {
            DotNet35Random rand = new DotNet35Random(Time.frameCount);
            this.fourthPhyObjsCnt = Math.Abs(rand.Next()) % this.maxMissionCnt;
            isReRanddomFourthPhyObjsCnt = false;
        }
        if (isFourthExecuting)
        {
            if (fourthPhyObjs == null)
            {
                fourthPhyObjs = InitPhyObjs(fourthPhyObjsCnt, GetRandomSize());
            }
            if (fourthPhyObjs.Length != fourthPhyObjsCnt)
            {
                fourthPhyObjs = InitPhyObjs(fourthPhyObjsCnt, GetRandomSize());
            }
            if (multithreadSystem.multithreadSystemEnable)
            {
                multithreadSystem.PrepareFourthPhyObjsData(fourthPhyObjs, 0.08f);
                multithreadSystem.Schedule();
                multithreadSystem.Complete();
            }
            else
            {
                for (int i = 0; i < fourthPhyObjs.Length; i++)
                {
                    fourthPhyObjs[i].InternalUpdate(0.08f);
                }
            }
            
        }
    }

    public MultithreadTestPhysicsObject[] InitPhyObjs(int _objCnt, int _size)
    {
        // Positions fall inside a sphere of radius _size and velocities inside the unit sphere; an
        // _objCnt of 0 gives an empty array.
        MultithreadTestPhysicsObject[] tmpPhyObjs = new MultithreadTestPhysicsObject[_objCnt];
        for (int i = 0; i < _objCnt; i++)
        {
            tmpPhyObjs[i].pos = UnityEngine.Random.insideUnitSphere * _size;
            tmpPhyObjs[i].vel = UnityEngine.Random.insideUnitSphere;
        }
        return tmpPhyObjs;
    }

    public void DrawPhyObj(MultithreadTestPhysicsObject[] _objs, Vector3 _center, Color _color)
    {
        if (_objs != null)
        {
            // The stride is chosen so that about showEachObjCnt objects are drawn. For 50000
            // objects with 1000 shown, it is 49999 / 1000 + 1 = 50, giving indices 0, 50, ...,
            // 49950, or 1000 in all. An empty array gives stride 1 and no draws.
            int numInterval = (_objs.Length - 1) / showEachObjCnt + 1;
            for (int i = 0; i < _objs.Length; i += numInterval)
            {
                // Four short rays form a cross in the horizontal plane at each sampled position.
                Debug.DrawRay(_objs[i].pos + _center, Vector3.right * 0.5f, _color);
                Debug.DrawRay(_objs[i].pos + _center, Vector3.forward * 0.5f, _color);
                Debug.DrawRay(_objs[i].pos + _center, Vector3.left * 0.5f, _color);
                Debug.DrawRay(_objs[i].pos + _center, Vector3.back * 0.5f, _color);
            }
        }
    }

    public int GetRandomSize()
    {
        DotNet35Random rand = new DotNet35Random(Time.frameCount);
        // The spread radius is clamped from below, so it ranges from 5 to 99, and values under 5
        // become 5.
        return Math.Max((Math.Abs(rand.Next()) % 100), 5);
    }
}
