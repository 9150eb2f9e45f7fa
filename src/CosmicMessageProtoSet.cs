/*
 * Defines cosmic message records with a position and a type, and computes the largest proto ID in
 * the loaded table.
 */
using System;
using UnityEngine;

[Serializable]
public class CosmicMessageProto : Proto
{
    public Vector3 Position;

    public ECosmicMessageType MessageType;
    
    [NonSerialized]
    public static int maxProtoId;

    /// <summary>
    /// Gives zero when the table is empty; IDs 3, 7 and 5 give 7.
    /// </summary>
    public static void InitMaxProtoId()
    {
        maxProtoId = 0;
        CosmicMessageProto[] dataArray = LDB.cosmicMessages.dataArray;
        for (int i = 0; i < dataArray.Length; i++)
        {
            if (dataArray[i].ID > maxProtoId)
            {
                maxProtoId = dataArray[i].ID;
            }
        }
    }
}

public class CosmicMessageProtoSet : ProtoSet<CosmicMessageProto>
{
}
