/// <summary>
/// Records an abnormality every time the console-use event fires, passing its five integer
/// arguments through unchanged as evidence.
/// </summary>
public class ABN_UseConsole : AbnormalityDeterminator
{
	protected override void OnRegEvent()
	{
		abnormalLogic.onUseConsole += OnUseConsole;
	}

	protected override void OnUnregEvent()
	{
		abnormalLogic.onUseConsole -= OnUseConsole;
	}

	private void OnUseConsole(int val1, int val2, int val3, int val4, int val5)
	{
		abnormalData.TriggerAbnormality(protoId, 0, new long[] { val1, val2, val3, val4, val5 });
	}
}
