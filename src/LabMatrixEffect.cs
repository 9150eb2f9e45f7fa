using UnityEngine;

/// <summary>
/// The matrix-cube effect over working labs. One effect object exists per running game: it is
/// made when the game begins and destroyed when it ends.
/// </summary>
public class LabMatrixEffect : MonoBehaviour
{
	private static LabMatrixEffect instance;

	private GameData gameData;

	/// <summary>
	/// Replaces any effect left from an earlier game.
	/// </summary>
	public static void CreateEffect(GameData gameData)
	{
		LabMatrixEffect.DestroyEffect();
		GameObject gameObject = new GameObject("Lab Matrix Effect");
		LabMatrixEffect.instance = gameObject.AddComponent<LabMatrixEffect>();
		LabMatrixEffect.instance.gameData = gameData;
	}

	public static void DestroyEffect()
	{
		if (LabMatrixEffect.instance != null)
		{
			LabMatrixEffect.instance.gameData = null;
			Object.Destroy(LabMatrixEffect.instance.gameObject);
			LabMatrixEffect.instance = null;
		}
	}
}
