using UnityEngine;

/// <summary>
/// The compute shaders the game's GPU passes run.
/// </summary>
public class GPGPUConfig : ScriptableObject
{
	public ComputeShader LODCullingShader;

	public ComputeShader SpaceLODCullingShader;

	public ComputeShader CloudCullingShader;

	public ComputeShader DysonSwarmShader;

	public ComputeShader WarningTransformShader;

	public ComputeShader CombatStatProcedureShader;
}
