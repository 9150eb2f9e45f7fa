/*
 * Owns a single root transform named Game Audio, created lazily at the world origin on first
 * access, and can destroy every child placed under it.
 */
using System;
using UnityEngine;


public static class GameAudio
{
    private static Transform _audioBox;

    public static Transform audioBox
    {
        get
        {
            if (GameAudio._audioBox == null)
            {
                GameAudio._audioBox = new GameObject("Game Audio")
                {
                    transform =
                    {
                        position = Vector3.zero,
                        rotation = Quaternion.identity
                    }
                }.transform;
            }
            return GameAudio._audioBox;
        }
    }

    public static void ClearAudio()
    {
        if (GameAudio._audioBox != null)
        {
            // Enumerating a Transform yields its direct children; Unity defers Destroy to the end
            // of the frame, so the loop walks an unchanged child list.
            foreach (object obj in GameAudio._audioBox)
            {
                UnityEngine.Object.Destroy(((Transform)obj).gameObject);
            }
        }
    }
}
