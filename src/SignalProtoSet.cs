/*
 * Resolves icons over one combined signal ID space, where ID ranges select signals, items, recipes
 * or techs, and builds such IDs from a type and a proto ID.
 */
using System.Collections.Concurrent;
using UnityEngine;

public class SignalProtoSet : ProtoSet<SignalProto>
{
    public Sprite IconSprite(int signalId)
    {
        // SignalId and IconSprite are inverses: recipe 5 becomes 20005, and IconSprite subtracts
        // 20000 to find recipe 5 again. IDs of 60000 or more return null.
        if (signalId < 1000) // Signal
        {
            var proto = Select(signalId);
            if (proto == null) return null;
            return proto.iconSprite;
        }

        if (signalId < 20000) // Item
        {
            var proto = LDB.items.Select(signalId);
            if (proto == null) return null;
            return proto.iconSprite;
        }

        if (signalId < 40000) // Recipe
        {
            var proto = LDB.recipes.Select(signalId - 20000);
            if (proto == null) return null;
            return proto.iconSprite;
        }

        if (signalId < 60000) // Tech
        {
            var proto = LDB.techs.Select(signalId - 40000);
            if (proto == null) return null;
            return proto.iconSprite;
        }

        return null;
    }

    public static int SignalId(ESignalType signalType, int protoId)
    {
        switch (signalType)
        {
            case ESignalType.Item:
                return protoId;
            case ESignalType.Recipe:
                return 20000 + protoId;
            case ESignalType.Tech:
                return 40000 + protoId;
            // Any other signal type passes the proto ID through unshifted.
            default:
                return protoId;
        }
    }
}
