/// <summary>
/// On each tech unlock, reports every prerequisite that is missing from history or not unlocked,
/// one record {techId, prerequisite id} per prerequisite.
/// </summary>
public class ABN_PreTechUnlocked : AbnormalityDeterminator
{
	protected override void OnRegEvent()
	{
		abnormalLogic.onUnlockTech += OnUnlockTech;
	}

	protected override void OnUnregEvent()
	{
		abnormalLogic.onUnlockTech -= OnUnlockTech;
	}

	private void OnUnlockTech(int techId)
	{
		TechProto techProto = LDB.techs.Select(techId);
		int[] preTechs = techProto.PreTechs;
		for (int i = 0; i < preTechs.Length; i++)
		{
			if (!gameData.history.techStates.ContainsKey(preTechs[i]) || !gameData.history.techStates[preTechs[i]].unlocked)
			{
				abnormalData.TriggerAbnormality(protoId, 0, new long[2] { techId, preTechs[i] });
			}
		}
	}
}
