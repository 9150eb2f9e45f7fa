using System;

[Serializable]
public class RecipeProto : Proto
{
}
