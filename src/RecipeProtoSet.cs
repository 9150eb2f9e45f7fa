/*
 * Declares the recipe prototype collection as an unextended ProtoSet of RecipeProto.
 */
using UnityEngine;

public class RecipeProtoSet : ProtoSet<RecipeProto>
{
   
}
