/*
 * Polls a key's current state through the Windows GetAsyncKeyState call. It returns false for
 * VKey.NONE or while the application is unfocused.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public static class WinInput
{
    [DllImport("user32.dll")]
    private static extern int GetAsyncKeyState(int vKey);
    
    // Exmaple: WinInput.GetKey(VKey.ARROW_UP);
    public static bool GetKey(VKey vkey)
    {
        if (vkey == VKey.NONE)
        {
            return false;
        }

        if (!Application.isFocused)
        {
            return false;
        }

        // Bit 15 is set while the key is down.
        return ((GetAsyncKeyState((int)vkey) & (1 << 15)) != 0);
    }
}
