/*
 * Drives a shield burst shader in three phases while start is set. _Ani1 ramps from 0 to 1 over
 * prepareTime, then a pause of waitTime follows. _Ani2 then ramps over burstTime, after which the
 * timers and both parameters reset and start clears.
 */
using UnityEngine;

public class TestShieldBurst : MonoBehaviour
{
	public Material material;
	
	public float prepareTime;
	
	public float burstTime;

	public float waitTime;

	public float shieldRadius;

	public bool start = false;
	
	private float curPrepareTime = 0;
	
	private float curBurstTime = 0;

	private float curWaitTime = 0;

	void Update()
	{
		if(start)
		{
			material.SetFloat("_Radius", shieldRadius);
			if(curPrepareTime < prepareTime)
			{
				material.SetFloat("_Ani1", curPrepareTime / prepareTime);
				// Each frame adds a fixed 0.016667 seconds, not the real frame time, so a
				// prepareTime of 1 takes about 60 frames whatever the frame rate.
				curPrepareTime += 0.016667f;
			}
			else
			{
				if(curWaitTime < waitTime)
				{
					curWaitTime += 0.016667f;
				}
				else if(curBurstTime < burstTime)
				{
					material.SetFloat("_Ani2", curBurstTime / burstTime);
					curBurstTime += 0.016667f;
				}
				else
				{
					start = false;

					curPrepareTime = 0;
				
					curBurstTime = 0;

					curWaitTime = 0;

					material.SetFloat("_Ani1", 0);
						
					material.SetFloat("_Ani2", 0);
				}
			}
		}
	}
}
