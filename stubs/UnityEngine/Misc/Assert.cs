// Stands in for Unity's assertions (UnityEngine.Assertions).
namespace UnityEngine.Assertions
{
	public static class Assert
	{
	}
}
