/*
 * Holds the data for one model preview: which model, its prototype id and object type, its pose
 * and its build condition; ModelGizmo reads modelIndex, pos and rot from it.
 */
using UnityEngine;


public class ModelPreview
{
    public int modelIndex;

    public int protoId;

    public EObjectType type;

    public float lrot;

    public Vector3 pos;

    public Quaternion rot;

    public EBuildCondition condition;

    /// <summary>
    /// protoId counts as a vein id only when type is Vein; for any other type this is 0.
    /// </summary>
    public int veinProtoId => (type != EObjectType.Vein) ? 0 : protoId;

    public int vegeProtoId => (type != EObjectType.Vegetable) ? 0 : protoId;

    public void Reset()
    {
        modelIndex = 0;
        protoId = 0;
        type = EObjectType.Entity;
        lrot = 0f;
        pos = Vector3.zero;
        rot = Quaternion.identity;
        condition = EBuildCondition.Ok;
    }
}
