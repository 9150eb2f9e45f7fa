/*
 * Holds a player prototype's prefab path and DIY path as plain serialized strings.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

[Serializable]
public class PlayerProto : Proto
{
    public string PrefabPath;
   
    public string DIYPath;
}
