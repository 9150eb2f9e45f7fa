/*
 * Deactivates its game object lifetime seconds after each enable, and restarts the countdown every
 * time it is enabled.
 */
using UnityEngine;
public class UIAutoDisable : MonoBehaviour
{
	private void OnEnable()
	{
		this.time = this.lifetime;
	}

	private void Update()
	{
		this.time -= Time.deltaTime;
		if (this.time <= 0f)
		{
			base.gameObject.SetActive(false);
		}
	}

	public float lifetime = 5f;

	private float time;
}
