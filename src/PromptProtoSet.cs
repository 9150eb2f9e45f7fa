/*
 * Declares the prompt prototype collection as an unextended ProtoSet of PromptProto.
 */
using System.Collections.Concurrent;
using UnityEngine;

public class PromptProtoSet : ProtoSet<PromptProto>
{
}
