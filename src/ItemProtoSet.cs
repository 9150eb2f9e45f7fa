/*
 * Declares the item prototype collection as an unextended ProtoSet of ItemProto.
 */
using System.Collections.Concurrent;
using UnityEngine;
using UnityEngine.Rendering;

public class ItemProtoSet : ProtoSet<ItemProto> {}
