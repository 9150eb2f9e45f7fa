/*
 * Declares the player prototype collection as an unextended ProtoSet of PlayerProto.
 */
using System.Collections.Concurrent;
using UnityEngine;

public class PlayerProtoSet : ProtoSet<PlayerProto>
{
}
