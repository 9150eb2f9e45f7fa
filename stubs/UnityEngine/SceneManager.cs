// Stands in for Unity's scene management; the game runs one scene, whose root host/ creates (Engine.LoadSceneObject).
namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
	}
}
