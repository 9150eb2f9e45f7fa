using System;

[Serializable]
public class ThemeProto : Proto
{
}
