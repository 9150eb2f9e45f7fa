/*
 * Holds a prompt's serialized Text field alongside a text property.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

[Serializable]
public class PromptProto : Proto
{
    public string text { get; set; }

    public string Text;
}
