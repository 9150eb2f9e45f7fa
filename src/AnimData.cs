// Token: 0x02000113 RID: 275
public struct AnimData
{
	/// <summary>
	/// Loops time through 0..1 at a rate scaled by power, and freezes it when state is 0. Only one
	/// 1 is subtracted per call: at time 0.9, dt 0.2 and power 1, time reaches 1.1 and wraps to
	/// 0.1.
	/// </summary>
	public void Step01(uint _state, float _dt)
	{
		this.state = _state;
		if (this.state < 1U)
		{
			return;
		}
		this.time += _dt * this.power;
		if (this.time > 1f)
		{
			this.time -= 1f;
		}
	}

	/// <summary>
	/// In state 1 time plays through prepare and then repeats the working span. In any other state,
	/// time inside prepare plays back down to 0, while time inside working plays forward to its end
	/// and then snaps back to prepare_length.
	/// </summary>
	public void Step(uint _state, float _dt)
	{
		this.state = _state;
		if (this.state == 1U)
		{
			this.time += _dt;
			if (this.time <= this.prepare_length + this.working_length)
			{
				return;
			}
			// Wraps back by one working span so prepare is not replayed. With prepare 0.5, working
			// 1 and time 1.6, time becomes 0.6.
			this.time -= this.working_length;
			return;
		}
		else
		{
			if (this.time <= 0f)
			{
				return;
			}
			if (this.time <= this.prepare_length)
			{
				this.time -= _dt;
				if (this.time >= 0f)
				{
					return;
				}
				this.time = 0f;
				return;
			}
			else
			{
				this.time += _dt;
				if (this.time <= this.prepare_length + this.working_length)
				{
					return;
				}
				this.time = this.prepare_length;
				return;
			}
		}
	}

	/// <summary>
	/// Same as the two-argument Step, but the lengths come from the arguments and the fields are
	/// not read.
	/// </summary>
	public void Step(uint _state, float _dt, float _working_length, float _prepare_length)
	{
		this.state = _state;
		if (this.state == 1U)
		{
			this.time += _dt;
			if (this.time <= _prepare_length + _working_length)
			{
				return;
			}
			this.time -= _working_length;
			return;
		}
		else
		{
			if (this.time <= 0f)
			{
				return;
			}
			if (this.time <= _prepare_length)
			{
				this.time -= _dt;
				if (this.time >= 0f)
				{
					return;
				}
				this.time = 0f;
				return;
			}
			else
			{
				this.time += _dt;
				if (this.time <= _prepare_length + _working_length)
				{
					return;
				}
				this.time = _prepare_length;
				return;
			}
		}
	}

	public void StepPoweredClamped(float _power, float _dt, uint _tar_state)
	{
		this.power = _power;
		// The top is 0.001 below the full length, so the forward clamp lands exactly on num and
		// the test below can reach _tar_state.
		float num = this.prepare_length + this.working_length - 0.001f;
		if (this.power > 0.1f)
		{
			this.time += _dt;
			if (this.time > num)
			{
				this.time = num;
			}
		}
		else
		{
			this.time -= _dt;
			if (this.time < 0f)
			{
				this.time = 0f;
			}
		}
		// _tar_state is reported only while time sits at the clamped end; otherwise state is 0.
		this.state = ((this.time >= num) ? _tar_state : 0U);
	}

	public void StepPoweredClamped2(float _power, float _dt, uint _tar_state)
	{
		this.power = _power;
		float num = this.working_length - 0.001f;
		if (this.power > 0.1f)
		{
			this.time += _dt;
			if (this.time > num)
			{
				this.time = num;
			}
			// prepare_length is used here as a phase accumulator that wraps every 30.
			this.prepare_length += _power * _dt;
			if (this.prepare_length > 30f)
			{
				this.prepare_length -= 30f;
			}
		}
		else
		{
			this.time -= _dt;
			if (this.time < 0f)
			{
				this.time = 0f;
			}
			// Shifts values above 15 down by 30 so the decay moves them toward 0 along the shorter
			// way: 20 becomes -10, then -9.7.
			if (this.prepare_length > 15f)
			{
				this.prepare_length -= 30f;
			}
			this.prepare_length *= 0.97f;
		}
		this.state = ((this.time >= num) ? _tar_state : 0U);
	}

	public void Step2(uint _state, float _dt, float _power, float _speed)
	{
		this.state = _state;
		this.power = _power;
		// With no prepare span, the animation is a plain loop scaled by power and speed, and it
		// holds still outside state 1.
		if (this.prepare_length == 0f)
		{
			if (this.state != 1U)
			{
				return;
			}
			this.time += _dt * this.power * _speed;
			if (this.time <= this.working_length)
			{
				return;
			}
			this.time -= this.working_length;
			return;
		}
		else if (this.state == 1U)
		{
			// The prepare phase runs at real time; only the working phase is scaled.
			if (this.time < this.prepare_length)
			{
				this.time += _dt;
			}
			else
			{
				this.time += _dt * this.power * _speed;
			}
			if (this.time <= this.prepare_length + this.working_length)
			{
				return;
			}
			this.time -= this.working_length;
			return;
		}
		else
		{
			if (this.time <= 0f)
			{
				return;
			}
			if (this.time <= this.prepare_length)
			{
				this.time -= _dt;
				if (this.time >= 0f)
				{
					return;
				}
				this.time = 0f;
				return;
			}
			else
			{
				this.time += _dt;
				if (this.time <= this.prepare_length + this.working_length)
				{
					return;
				}
				this.time = this.prepare_length;
				return;
			}
		}
	}

	public void Step3(uint _state, float _dt)
	{
		this.state = _state;
		if (this.state == 1U)
		{
			this.time += _dt;
			if (this.time <= 2f + this.prepare_length + this.working_length)
			{
				return;
			}
			this.time -= this.working_length;
			return;
		}
		else
		{
			// A 2-second lead-in comes before prepare. Outside state 1, time below 2 moves up to
			// 2, and time inside prepare moves back down to 2.
			if (this.time <= 2f + this.prepare_length)
			{
				if (this.time < 2f)
				{
					this.time += _dt;
					return;
				}
				this.time -= _dt;
				if (this.time >= 2f)
				{
					return;
				}
				this.time = 2f;
				return;
			}
			else
			{
				this.time += _dt;
				if (this.time <= 2f + this.prepare_length + this.working_length)
				{
					return;
				}
				this.time = 2f + this.prepare_length;
				return;
			}
		}
	}

	// Token: 0x04000862 RID: 2146
	public float time;

	// Token: 0x04000863 RID: 2147
	public float prepare_length;

	// Token: 0x04000864 RID: 2148
	public float working_length;

	// Token: 0x04000865 RID: 2149
	public uint state;

	// Token: 0x04000866 RID: 2150
	public float power;

	// Token: 0x04000867 RID: 2151
	public const int dataLen = 20;
}
