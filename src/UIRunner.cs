using UnityEngine;

/// <summary>
/// Drives the UI from Unity callbacks: it builds the root in Awake and wraps its updates in
/// performance samples. It runs after the game's scripts in each frame, so the UI shows the state
/// they reached in it.
/// </summary>
[DefaultExecutionOrder(100)]
public class UIRunner : MonoBehaviour
{
    public UIRoot uiRoot;

    public UIFatalErrorTip fatalErrorTip;

    private void Awake()
    {
        uiRoot._Create();
        uiRoot._Init(null);
        uiRoot._Open();
        fatalErrorTip._Create();
        fatalErrorTip._Init(null);
    }

    private void Update()
    {
        PerformanceMonitor.BeginSample(ECpuWorkEntry.UI);
        uiRoot._Update();
        PerformanceMonitor.EndSample(ECpuWorkEntry.UI);
    }

    private void LateUpdate()
    {
        PerformanceMonitor.BeginSample(ECpuWorkEntry.UI);
        uiRoot._LateUpdate();
        // Runs after all UI late updates, so any cursor requests made this frame are settled at
        // the end.
        UICursor.EndCursorDetermine();
        PerformanceMonitor.EndSample(ECpuWorkEntry.UI);
    }

    /// <summary>
    /// Tears the UI down in the order close, free, destroy, and only while a root instance still
    /// exists.
    /// </summary>
    public static void HandleApplicationQuit()
    {
        Debug.Log("UIRunner.HandleApplicationQuit()");
        if (UIRoot.instance != null)
        {
            UIFatalErrorTip.instance._Destroy();
            UIRoot.instance._Close();
            UIRoot.instance._Free();
            UIRoot.instance._Destroy();
        }
    }
}
