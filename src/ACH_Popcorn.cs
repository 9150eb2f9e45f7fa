/// <summary>
/// Only reads the first parameter into oneHitKill at init; OnInit fails without it.
/// </summary>
public class ACH_Popcorn: AchievementDeterminator
{
	private int oneHitKill;
	protected override bool OnInit()
	{
		if(!base.OnInit()){
			return false;
		}
		if (parameters != null && parameters.Length >= 1){
			oneHitKill = (int) parameters[0];
			return true;
		}
		return false;
	}
}
