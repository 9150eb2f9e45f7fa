/*
 * Typed table of FleetProto records with ProtoSet's ID lookup.
 */
using UnityEngine;

public class FleetProtoSet : ProtoSet<FleetProto>
{
}
