/*
 * Polls the screen size every frame and calls the static onScreenResolutionChange callback when
 * the width or height differs from the last recorded pair.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class GlobalEvent : MonoBehaviour
{
    public static Action onScreenResolutionChange;
    
    private int _last_screen_width;
    private int _last_screen_height;

    void Start()
    {
        InitScreenResolutionVars();
    }

    void Update()
    {
        UpdateScreenResolutionVars();
    }

    private void InitScreenResolutionVars()
    {
        _last_screen_width = Screen.width;
        _last_screen_height = Screen.height;
    }
    
    private void UpdateScreenResolutionVars()
    {
        // Start records the size at startup, so the first frame does not fire the callback. The
        // pair is stored only after the callback runs, so each change fires it once.
        if (_last_screen_width != Screen.width || _last_screen_height != Screen.height)
        {
            if (onScreenResolutionChange != null)
            {
                onScreenResolutionChange();
            }

            _last_screen_width = Screen.width;
            _last_screen_height = Screen.height;
        }
    }
}
