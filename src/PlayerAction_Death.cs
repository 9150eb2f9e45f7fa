/*
 * Runs the player's death and respawn sequence on each game tick. While the player is dead and no
 * respawn has been requested, GameTick advances the armor wreckage and, in space, keeps the player
 * at the wreckage centre. Once Respawn sets a mode, RespawnLogic steps that mode's stage machine
 * and counts respawnTick. The sequence ends in RespawnFinally, which revives the player, picks a
 * movement state from altitude, charges the chosen cost and clears the state. Costs come from a
 * static table of tiers chosen by death count; each option holds six amounts whose indexes line up
 * with PropertySystem.matrixIds.
 */
using UnityEngine;

public class PlayerAction_Death : PlayerAction
{
	public override void Init(Player _player)
	{
		base.Init(_player);
		// Caches the mecha and armor model from the player so later ticks need not go through the
		// player.
		this.mecha = _player.mecha;
		this.mechaArmorModel = _player.mechaArmorModel;
		this.respawnStage = 0;
		this.respawnMode = 0;
		// A value of -1 means no respawn cost option is selected, and SettleRespawnCost then
		// charges nothing.
		this.selectedRespawnOption = -1;
		this.respawnTick = 0;
	}

	public override void Free()
	{
		this.respawnStage = 0;
		this.respawnMode = 0;
		this.selectedRespawnOption = -1;
		this.respawnTick = 0;
		// Respawn state is cleared before base.Free runs, so a reused instance starts out not
		// respawning.
		base.Free();
	}

	/// <summary>
	/// Three cases. A dead player who is idle keeps the wreckage moving, and a dead player who is
	/// respawning advances RespawnLogic. A live player has invincibleTicks counted down by one per
	/// tick, and any negative value is clamped to zero.
	/// </summary>
	public override void GameTick(long timei)
	{
		if (!this.player.isAlive)
		{
			if (!this.respawning)
			{
				this.mechaArmorModel.GameTickWreckages();
				if (this.player.planetData == null)
				{
					// In space there is no planet frame, so the player simply follows the wreckage
					// centre. DetermineRelative runs after this move and before the wreckage
					// transforms are synced.
					this.player.uPosition = this.mechaArmorModel.wreckagesCenterUPos;
				}
				GameMain.data.DetermineRelative();
				this.mechaArmorModel.SyncWreckagesTrans();
			}
			else
			{
				this.RespawnLogic();
			}
		}
		else if (this.player.invincibleTicks > 0)
		{
			this.player.invincibleTicks--;
		}
		else
		{
			this.player.invincibleTicks = 0;
		}
	}

	public void RespawnFinally()
	{
		// The isAlive guard makes a second call do nothing.
		if (!this.player.isAlive)
		{
			this.mechaArmorModel.ClearWreckages();
			this.player.isAlive = true;
			this.player.timeSinceKilled = 0;
			// Grants 300 ticks of invincibility, which GameTick counts down.
			this.player.invincibleTicks = PlayerAction_Death.INVINCIBLE_TICKS_AFTER_RESPAWN;
			this.mecha.Respawn();
			this.mechaArmorModel.Respawn();
			this.player.uVelocity = VectorLF3.zero;
			this.controller.velocity = Vector3.zero;
			this.controller.ClearForce();
			this.player.cameraTarget.localPosition = Vector3.zero;
			this.player.cameraTarget.localRotation = Quaternion.identity;
			PlanetData planetData = this.player.planetData;
			if (planetData == null)
			{
				this.controller.movementStateInFrame = EMovementState.Sail;
			}
			else
			{
				float realRadius = planetData.realRadius;
				// Gives the altitude above the surface, floored at -0.1 × radius. For example,
				// with radius 200 and magnitude 150: max(150, 180) − 200 = −20.
				float num = Mathf.Max(this.player.position.magnitude, realRadius * 0.9f) - realRadius;
				// A non-gas planet gives Walk below 10 units of altitude and Sail above. A gas
				// planet gives Fly below 48 and Sail above. So magnitude 215 at radius 200 gives
				// altitude 15, which is Sail on rock and Fly on gas.
				if (planetData.type != EPlanetType.Gas && num < 10f)
				{
					this.controller.movementStateInFrame = EMovementState.Walk;
				}
				else if (planetData.type == EPlanetType.Gas && num < 48f)
				{
					this.controller.movementStateInFrame = EMovementState.Fly;
				}
				else
				{
					this.controller.movementStateInFrame = EMovementState.Sail;
				}
			}
			// Must run before ResetRespawnState, because SettleRespawnCost reads respawnMode to
			// decide whether the cost is doubled.
			this.SettleRespawnCost();
			this.ResetRespawnState();
		}
	}

	public void RespawnLogic()
	{
		// Mode 1 is instant: the player is placed at the wreckage centre and revived in the same
		// tick.
		if (this.respawnMode == 1)
		{
			this.player.uPosition = this.mechaArmorModel.wreckagesCenterUPos;
			this.RespawnFinally();
			return;
		}
		else if (this.respawnMode == 2)
		{
			// Mode 2 works in stages. Stage 0 places the player and prepares the wreckage, stage 1
			// plays the wreckage animation, and stage 2 revives the player.
			switch (this.respawnStage)
			{
			case 0:
				if (MechaArmorModel.all_wreckages != null)
				{
					if (this.player.planetData == null)
					{
						for (int i = 0; i < MechaArmorModel.all_wreckages.Count; i++)
						{
							ArmorWreckage armorWreckage = MechaArmorModel.all_wreckages[i];
							if (armorWreckage != null)
							{
								// The player is moved to the wreckage centre, so each piece's
								// transform is set relative to that centre.
								armorWreckage.transform.position = armorWreckage.uPos - this.mechaArmorModel.wreckagesCenterUPos;
							}
						}
						this.player.uPosition = this.mechaArmorModel.wreckagesCenterUPos;
					}
					else
					{
						// Converts the wreckage centre into planet-local coordinates. If the
						// player's current altitude is under 0.5, the point is pushed out to
						// radius + 0.5.
						Vector3 vector = Maths.QInvRotate(GameMain.data.relativeRot, this.mechaArmorModel.wreckagesCenterUPos - GameMain.data.relativePos);
						float realRadius = this.player.planetData.realRadius;
						if (Mathf.Max(this.player.position.magnitude, realRadius * 0.9f) - realRadius < 0.5f)
						{
							vector = vector.normalized * (realRadius + 0.5f);
						}
						this.player.position = vector;
						this.player.uPosition = this.player.planetData.uPosition + this.player.planetData.runtimeRotation * this.player.position;
						this.player.cameraTarget.localPosition = Vector3.zero;
					}
					this.mechaArmorModel.PrepareRespawn();
					this.respawnStage = 1;
				}
				else
				{
					// With no wreckage list, stage 1 is skipped and the next tick revives the
					// player.
					this.respawnStage = 2;
				}
				break;
			case 1:
				// Stage 2 is first set at tick 191. Wreckage logic still runs on that tick, and
				// the player is revived on the following one.
				if (this.respawnTick > 190)
				{
					this.respawnStage = 2;
				}
				if (this.player.planetData != null)
				{
					float realRadius2 = this.player.planetData.realRadius;
					if (Mathf.Max(this.player.position.magnitude, realRadius2 * 0.9f) - realRadius2 < 6f)
					{
						Vector3 vector2 = this.player.position.normalized * (realRadius2 + 6f);
						// Each tick moves the player a fraction fixedDeltaTime of the way toward 6
						// units above the surface, easing them up rather than snapping.
						this.player.position = Vector3.Lerp(this.player.position, vector2, Time.fixedDeltaTime);
						this.player.uPosition = this.player.planetData.uPosition + this.player.planetData.runtimeRotation * this.player.position;
						this.player.cameraTarget.localPosition = Vector3.zero;
					}
				}
				this.mechaArmorModel.WreckagesRespawnLogic(this.respawnTick);
				break;
			case 2:
				this.RespawnFinally();
				return;
			}
		}
		else if (this.respawnMode == 3)
		{
			switch (this.respawnStage)
			{
			case 0:
				UIRoot.instance.OpenLoadingUI();
				this.player.PrepareRedeploy();
				// If the birth planet's factory is already loaded, travel finishes at once.
				// Otherwise fast travel starts and stage 1 waits for it.
				if (GameMain.galaxy.PlanetById(GameMain.galaxy.birthPlanetId).factoryLoaded)
				{
					this.controller.actionSail.FastTravelToPlanetFinally(GameMain.galaxy.PlanetById(GameMain.galaxy.birthPlanetId));
				}
				else
				{
					this.controller.actionSail.StartFastTravelToPlanet(GameMain.galaxy.PlanetById(GameMain.galaxy.birthPlanetId));
				}
				this.respawnStage = 1;
				break;
			case 1:
				// Waits until fast travel has ended and at least 121 ticks have passed.
				if (!this.player.fastTravelling && this.respawnTick > 120)
				{
					this.respawnStage = 2;
				}
				break;
			case 2:
			{
				// RespawnFinally picks the movement state from the old position. The position is
				// overwritten with the birth point only afterwards.
				this.RespawnFinally();
				PlanetData planetData = GameMain.galaxy.PlanetById(GameMain.galaxy.birthPlanetId);
				this.controller.velocity = Vector3.zero;
				this.player.uPosition = planetData.uPosition + planetData.runtimeRotation * planetData.birthPoint;
				this.player.position = planetData.birthPoint;
				UIRoot.instance.CloseLoadingUI();
				return;
			}
			}
		}
		// Reached only by ticks that do not revive the player. Since respawning is true while
		// respawnTick > 0, GameTick keeps calling RespawnLogic until ResetRespawnState clears the
		// tick.
		this.respawnTick++;
	}

	public void Respawn(int _respawnMode)
	{
		// A request is ignored while the player is alive or a respawn is already running, so
		// repeated calls cannot change the mode mid-sequence.
		if (!this.player.isAlive && !this.respawning)
		{
			this.ResetRespawnState();
			this.respawnMode = _respawnMode;
		}
	}

	public void ResetRespawnState()
	{
		this.respawnStage = 0;
		this.respawnMode = 0;
		this.respawnTick = 0;
	}

	public void SettleRespawnCost()
	{
		// Sandbox games, or no selected option (-1), pay nothing.
		if (GameMain.data.gameDesc.isSandboxMode || this.selectedRespawnOption < 0)
		{
			return;
		}
		// An index of kRespawnCostsCount (20) or more is reduced by 20. For example, 21 becomes 1.
		if (this.selectedRespawnOption >= PlayerAction_Death.kRespawnCostsCount)
		{
			this.selectedRespawnOption -= PlayerAction_Death.kRespawnCostsCount;
		}
		long clusterSeedKey = GameMain.data.GetClusterSeedKey();
		int[] matrixIds = PropertySystem.matrixIds;
		int[] array = this.GetCurrentOptions()[this.selectedRespawnOption];
		for (int i = 0; i < array.Length; i++)
		{
			if (array[i] > 0)
			{
				int num = matrixIds[i];
				// Mode 2 costs double. For example, option {30,0,0,0,0,0} consumes 60 of
				// matrixIds[0].
				int num2 = array[i] * ((this.respawnMode != 2) ? 1 : 2);
				DSPGame.propertySystem.AddItemConsumption(clusterSeedKey, num, num2);
				GameMain.data.history.AddPropertyItemConsumption(num, num2, false);
			}
		}
		// Cleared so a later respawn is not charged again without a new selection.
		this.selectedRespawnOption = -1;
	}

	public int[][] GetCurrentOptions()
	{
		// The tier is deathCount − 1, clamped to 0..19. So 1 death uses respawnCost1, and 25
		// deaths use respawnCost20. The count is read from GameMain.mainPlayer, not this.player.
		int num = GameMain.mainPlayer.deathCount - 1;
		if (num < 0)
		{
			num = 0;
		}
		if (num > PlayerAction_Death.respawnCosts.Length - 1)
		{
			num = PlayerAction_Death.respawnCosts.Length - 1;
		}
		return PlayerAction_Death.respawnCosts[num];
	}

	public int[][] GetNextOptions()
	{
		// Same as GetCurrentOptions but without the −1, so it returns the tier one death ahead.
		int num = GameMain.mainPlayer.deathCount;
		if (num < 0)
		{
			num = 0;
		}
		if (num > PlayerAction_Death.respawnCosts.Length - 1)
		{
			num = PlayerAction_Death.respawnCosts.Length - 1;
		}
		return PlayerAction_Death.respawnCosts[num];
	}

	public bool respawning
	{
		get
		{
			// True from Respawn until ResetRespawnState, because either a mode or a started tick
			// counts.
			return this.respawnMode > 0 || this.respawnTick > 0;
		}
	}

	public static int kRespawnCostsCount
	{
		get
		{
			// Counts tiers, not options within a tier.
			return PlayerAction_Death.respawnCosts.Length;
		}
	}

	public Mecha mecha;

	public MechaArmorModel mechaArmorModel;

	public const int INVINCIBLE_TICKS_AFTER_RESPAWN = 300;

	public int respawnStage;

	public int respawnMode;

	public int respawnTick;

	public int selectedRespawnOption = -1;

	/// <summary>
	/// Each tier holds one or two options. Each option lists six amounts by matrixIds index, and
	/// zero entries are skipped when charging.
	/// </summary>
	private static int[][] respawnCost1 = new int[][]
	{
		new int[]
		{
			6,
			0,
			0,
			0,
			0,
			0
		}
	};

	private static int[][] respawnCost2 = new int[][]
	{
		new int[]
		{
			30,
			0,
			0,
			0,
			0,
			0
		},
		new int[]
		{
			0,
			6,
			0,
			0,
			0,
			0
		}
	};

	private static int[][] respawnCost3 = new int[][]
	{
		new int[]
		{
			60,
			0,
			0,
			0,
			0,
			0
		},
		new int[]
		{
			0,
			12,
			0,
			0,
			0,
			0
		}
	};

	private static int[][] respawnCost4 = new int[][]
	{
		new int[]
		{
			120,
			0,
			0,
			0,
			0,
			0
		},
		new int[]
		{
			0,
			30,
			0,
			0,
			0,
			0
		}
	};

	private static int[][] respawnCost5 = new int[][]
	{
		new int[]
		{
			0,
			60,
			0,
			0,
			0,
			0
		},
		new int[]
		{
			0,
			30,
			12,
			0,
			0,
			0
		}
	};

	private static int[][] respawnCost6 = new int[][]
	{
		new int[]
		{
			0,
			120,
			0,
			0,
			0,
			0
		},
		new int[]
		{
			0,
			30,
			30,
			0,
			0,
			0
		}
	};

	private static int[][] respawnCost7 = new int[][]
	{
		new int[]
		{
			0,
			180,
			0,
			0,
			0,
			0
		},
		new int[]
		{
			0,
			0,
			60,
			0,
			0,
			0
		}
	};

	private static int[][] respawnCost8 = new int[][]
	{
		new int[]
		{
			0,
			0,
			120,
			0,
			0,
			0
		},
		new int[]
		{
			0,
			0,
			0,
			30,
			0,
			0
		}
	};

	private static int[][] respawnCost9 = new int[][]
	{
		new int[]
		{
			0,
			0,
			180,
			0,
			0,
			0
		},
		new int[]
		{
			0,
			0,
			0,
			60,
			0,
			0
		}
	};

	private static int[][] respawnCost10 = new int[][]
	{
		new int[]
		{
			0,
			0,
			180,
			60,
			0,
			0
		},
		new int[]
		{
			0,
			0,
			0,
			120,
			0,
			0
		}
	};

	private static int[][] respawnCost11 = new int[][]
	{
		new int[]
		{
			0,
			0,
			180,
			120,
			0,
			0
		},
		new int[]
		{
			0,
			0,
			0,
			180,
			0,
			0
		}
	};

	private static int[][] respawnCost12 = new int[][]
	{
		new int[]
		{
			0,
			0,
			180,
			180,
			0,
			0
		},
		new int[]
		{
			0,
			0,
			0,
			180,
			30,
			0
		}
	};

	private static int[][] respawnCost13 = new int[][]
	{
		new int[]
		{
			0,
			0,
			360,
			180,
			0,
			0
		},
		new int[]
		{
			0,
			0,
			0,
			180,
			60,
			0
		}
	};

	private static int[][] respawnCost14 = new int[][]
	{
		new int[]
		{
			0,
			0,
			360,
			360,
			0,
			0
		},
		new int[]
		{
			0,
			0,
			0,
			180,
			120,
			0
		}
	};

	private static int[][] respawnCost15 = new int[][]
	{
		new int[]
		{
			0,
			0,
			0,
			360,
			120,
			0
		},
		new int[]
		{
			0,
			0,
			0,
			180,
			180,
			0
		}
	};

	private static int[][] respawnCost16 = new int[][]
	{
		new int[]
		{
			0,
			0,
			0,
			360,
			180,
			0
		},
		new int[]
		{
			0,
			0,
			0,
			0,
			0,
			180
		}
	};

	private static int[][] respawnCost17 = new int[][]
	{
		new int[]
		{
			0,
			0,
			0,
			360,
			360,
			0
		},
		new int[]
		{
			0,
			0,
			0,
			0,
			0,
			270
		}
	};

	private static int[][] respawnCost18 = new int[][]
	{
		new int[]
		{
			0,
			0,
			0,
			0,
			0,
			300
		}
	};

	private static int[][] respawnCost19 = new int[][]
	{
		new int[]
		{
			0,
			0,
			0,
			0,
			0,
			330
		}
	};

	private static int[][] respawnCost20 = new int[][]
	{
		new int[]
		{
			0,
			0,
			0,
			0,
			0,
			360
		}
	};

	/// <summary>
	/// Ordered tiers. Index n is used after n + 1 deaths, and the last tier repeats for any later
	/// death.
	/// </summary>
	private static int[][][] respawnCosts = new int[][][]
	{
		PlayerAction_Death.respawnCost1,
		PlayerAction_Death.respawnCost2,
		PlayerAction_Death.respawnCost3,
		PlayerAction_Death.respawnCost4,
		PlayerAction_Death.respawnCost5,
		PlayerAction_Death.respawnCost6,
		PlayerAction_Death.respawnCost7,
		PlayerAction_Death.respawnCost8,
		PlayerAction_Death.respawnCost9,
		PlayerAction_Death.respawnCost10,
		PlayerAction_Death.respawnCost11,
		PlayerAction_Death.respawnCost12,
		PlayerAction_Death.respawnCost13,
		PlayerAction_Death.respawnCost14,
		PlayerAction_Death.respawnCost15,
		PlayerAction_Death.respawnCost16,
		PlayerAction_Death.respawnCost17,
		PlayerAction_Death.respawnCost18,
		PlayerAction_Death.respawnCost19,
		PlayerAction_Death.respawnCost20
	};
}
