/// <summary>
/// Tracks sailing speed within the ionosphere height of a planet while the ship moves nearly
/// horizontally, using a fast and a slow exponential average. While the fast average leads and the
/// slow one stays under 340, it reports the fast average as progress. checkFlag marks a running
/// measurement: starting one seeds both averages with the current speed, and breaking any condition
/// zeroes them.
/// </summary>
public class ACH_SonicBoom: AchievementDeterminator
{
	/// <summary>
	/// 音速，单位 m/s
	/// </summary>
	private const float SPEED_OF_SOUND = 340f;
	
	private double preSpeed = 0f;
	private double fastAvg = 0f;
	private double slowAvg = 0f;
	private double openSpeed = 0f;
    private bool checkFlag = false;

	protected override bool OnInit()
	{
		if(!base.OnInit()){
			return false;
		}
		if(gameData == null){
			return false;
		}
		checkFlag = false;
		return true;
	}
	
	protected override void OnFree()
	{
		this.gameData = null;
	}
	
	protected override void OnGameTick(long gameTick)
	{
		//假如玩家当前为飞船状态，且在当前星球大气层内
		if (gameData.mainPlayer.movementState == EMovementState.Sail
			&& gameData.localPlanet != null
			&& gameData.localPlanet.ionHeight > 0)
		{	
            VectorLF3 gravityDir = gameData.mainPlayer.uPosition - gameData.localPlanet.uPosition; //重力/反重力方向
			double distance = gravityDir.magnitude - gameData.localPlanet.realRadius; //玩家距星球表面距离
			if (distance <= gameData.localPlanet.ionHeight)
			{
				VectorLF3 vDir = gameData.mainPlayer.controller.actionSail.visual_uvel; //飞船水平方向单位速度
				// Taking the absolute value treats climbing and diving alike.
				double angle = System.Math.Abs(VectorLF3.Dot(vDir.normalized, gravityDir.normalized));
				// angle 为 0.5 时，飞船方向相对星球法线角度为 60 度
				if (angle <= 0.5)
				{	
					//记录飞船速度
					if (!checkFlag)
					{
						//开启检查时重置中快均速
						fastAvg = slowAvg = gameData.mainPlayer.controller.actionSail.visual_uvel.magnitude;
						checkFlag = true;
					}
				}
				else
					checkFlag = false;
			}
			else
				checkFlag = false;
		}
		else
			checkFlag = false;
			
		if (checkFlag)
		{
			var speed = gameData.mainPlayer.controller.actionSail.visual_uvel.magnitude;
			const double fastAvg_a = 0.04; //爆表指数加权系数
			const double slowAvg_a = 0.01; //信号检测指数加权系数（避免误触发）
			fastAvg = fastAvg * (1 - fastAvg_a) + speed * fastAvg_a;
			slowAvg = slowAvg * (1 - slowAvg_a) + speed * slowAvg_a;
			// For example, with both averages at 300 and speed 400, fast becomes 304 and slow 301,
			// giving progress 304. On the seeding tick both averages equal the speed, so no
			// progress is reported.
			if (fastAvg > slowAvg && slowAvg < 340f)
			{
				SetProgress((long)fastAvg);
				if(DSPGame.achievementSystem.IsLocalAchievementUnlocked(this.protoId))
					Free();
			}
		}
		else
		{
			fastAvg = slowAvg = 0f;
		}
	}
}
