/// <summary>
/// Picks one prototype table by parameters[0], then when a game begins and before each save
/// recomputes the table's signature and compares it with the one the table stores, reporting the
/// type code on a mismatch.
/// </summary>
public class ABN_ProtoData : AbnormalityDeterminator
{
	private int protoType;

	private ProtoTable protoTable;

	protected override bool OnInit()
	{
		if (!base.OnInit())
		{
			return false;
		}
		// Init fails without at least one parameter; a type outside 1 to 5 still returns true but
		// leaves protoTable null.
		if (parameters != null && parameters.Length >= 1)
		{
			protoType = (int)parameters[0];
			switch (protoType)
			{
			case 1:
				protoTable = LDB.items;
				break;
			case 2:
				protoTable = LDB.techs;
				break;
			case 3:
				protoTable = LDB.recipes;
				break;
			case 4:
				protoTable = LDB.veges;
				break;
			case 5:
				protoTable = LDB.veins;
				break;
			}
			return true;
		}
		return false;
	}

	protected override void OnFree()
	{
		base.OnFree();
		protoType = 0;
		protoTable = null;
	}

	protected override void OnRegEvent()
	{
		abnormalLogic.beforeGameSave += CheckProto;
		abnormalLogic.onGameBegin += CheckProto;
	}

	protected override void OnUnregEvent()
	{
		abnormalLogic.beforeGameSave -= CheckProto;
		abnormalLogic.onGameBegin -= CheckProto;
	}

	private void CheckProto()
	{
		if (!protoTable.Signature.Equals(ProtoSignature_0_9_25_2367.CalculateSignature(protoTable)))
		{
			abnormalData.TriggerAbnormality(protoId, 0, new long[] { protoType });
		}
	}
}
