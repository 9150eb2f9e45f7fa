/*
 * Holds a signal's grid slot and icon path; Preload localizes the name and loads the sprite that
 * iconSprite returns.
 */
using System;
using System.Collections.Concurrent;
using UnityEngine;
using UnityEngine.Rendering;

[Serializable]
public class SignalProto : Proto
{
    public Sprite iconSprite
    {
        get
        {
            return _iconSprite;
        }
    }

    public string description { get; set; }

    public int GridIndex;

    public string IconPath;

    private Sprite _iconSprite;

    public void Preload()
    {
        name = Localization.Translate(Name);
        _iconSprite = Resources.Load<Sprite>(IconPath);
    }
}
