/*
 * Captures the settings of one building into a value snapshot, stores them as a flat int array,
 * and writes them back onto live entities and prebuilds. Objects are addressed by a signed id: a
 * positive id indexes factory.entityPool, and a negated id indexes factory.prebuildPool. A copy
 * reads component pools into the fields through CopyFromFactoryObject or CopyFromBuildPreview.
 * CanPasteToFactoryObject checks that the target fits, and PasteToFactoryObject then applies the
 * fields or rewrites a prebuild's array through ToParamsArray. FromParamsArray reads such an array
 * back, and the static ApplyPrebuildParametersToEntity applies one straight to an entity. The
 * static clipboard and template snapshots are shared, and because copying a struct copies only
 * array references, their arrays can be shared too.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public struct BuildingParameters
{
	/// <summary>
	/// Sets the length of the monitor, dispenser and turret parameter arrays. It is also the size
	/// of the station slot block, which starts at offset 192, so the station settings block begins
	/// at 192 + 128 = 320.
	/// </summary>
	public const int kAddonParamsLength = 128;
	/// <summary>
	/// Sets the size of a full station array. The storage block uses entries 0–191 at 6 per
	/// storage, the slot block uses 192–319 at 4 per slot, and the settings block uses 320–383.
	/// CopyFromFactoryObject leaves every later entry zero.
	/// </summary>
	public const int kStationParamsLength = 2048;

	/// <summary>
	/// This is shared, static and mutable, so a copy made anywhere is seen by every reader.
	/// Assigning it copies the scalar fields but shares the arrays.
	/// </summary>
	public static BuildingParameters clipboard = default(BuildingParameters);
    public static BuildingParameters template = default(BuildingParameters);

    /// <summary>
    /// Each access builds a new default value, which has every array null and every number zero.
    /// </summary>
    public static BuildingParameters zero => default(BuildingParameters);

	/// <summary>
	/// Chooses which layout the mode fields and the parameters array follow. Every conversion and
	/// paste branches on it, and a paste to a target whose type does not match does nothing.
	/// </summary>
	public BuildingType type;

	public int itemId;

	public int modelIndex;

	public float yaw;

	public ERecipeType recipeType;

	public int recipeId;

	public int filterId;

	// components' raw data
	public int mode0;
	/// <summary>
	/// The meaning of mode0 to mode3 depends on type. For a splitter they are priority flags for
	/// belts A to D. For storage they are the bans and a filtered flag (0 or 9), and for a tank
	/// they are the output and input switches as 1 or -1. For a lab they are a mode of 0, 1 or 2
	/// plus a force-acceleration flag, and for several single-setting types mode0 is the only
	/// setting.
	/// </summary>
	public int mode1;
	public int mode2;
	public int mode3;
	/// <summary>
	/// Holds the extra data for each type in the snapshot's own layout. That layout differs from
	/// the flat array made by ToParamsArray for some types: for a battle base, for example, the
	/// first mode values sit in the flat array but not here.
	/// </summary>
	public int[] parameters;
	/// <summary>
	/// CopyInserters fills these three arrays with 16 entries, one for each connection slot of the
	/// building. A length of 0 means no inserter; a negative length marks an inserter taking output
	/// from the building, and a positive one an inserter feeding into it.
	/// </summary>
	public int[] inserterItemIds;
	public int[] inserterLengths;
	public int[] inserterFilters;

	/// <summary>
	/// Resets every field, including type, and drops all arrays. CopyFromFactoryObject calls it
	/// first so that no field survives from an earlier copy.
	/// </summary>
	public void SetEmpty()
	{
		type = BuildingType.None;
		itemId = 0;
		modelIndex = 0;
		yaw = 0f;
		recipeType = ERecipeType.None;
		recipeId = 0;
		filterId = 0;
		mode0 = 0;
		mode1 = 0;
		mode2 = 0;
		mode3 = 0;
		parameters = null;
		inserterItemIds = null;
		inserterLengths = null;
		inserterFilters = null;
	}

	/// <summary>
	/// Dropping these makes GenerateBuildPreviews emit only the building itself, with no attached
	/// inserters.
	/// </summary>
	public void ClearInserters()
	{
		inserterItemIds = null;
		inserterLengths = null;
		inserterFilters = null;
	}

	/// <summary>
	/// Turns the snapshot into the flat array kept on prebuilds and build previews. The caller's
	/// array is reused when it is long enough and is otherwise replaced. _paramCount receives the
	/// number of entries used: 6 for a splitter, 110 for storage, and 0 for any type with no
	/// branch.
	/// </summary>
	public void ToParamsArray(ref int[] _parameters, ref int _paramCount)
	{
		// The target array is cleared before any type branch runs, so an entry a branch does not
		// write ends up zero rather than stale. For a station, only the first 2048 entries are
		// cleared.
		if (_parameters != null) 
		{
			if (type == BuildingType.Station)
			{
				Array.Clear(_parameters, 0, _parameters.Length >= kStationParamsLength ? kStationParamsLength : _parameters.Length);
			}
			else
			{
				Array.Clear(_parameters, 0, _parameters.Length);
			}
		}
		// For a Miner nothing is written, and _paramCount keeps the value the caller passed in.
		if (type != BuildingType.Miner)
		{
			if (type == BuildingType.Splitter)
			{
				// The splitter layout puts the four priority flags in 0–3 and the slot-preset and
				// filter-preset values in 4 and 5. The length checks treat a missing or short
				// parameters array as zeros.
				_paramCount = 6;
				if (_parameters == null || _parameters.Length < _paramCount)
				{
					_parameters = new int[_paramCount];
				}
				_parameters[0] = mode0;
				_parameters[1] = mode1;
				_parameters[2] = mode2;
				_parameters[3] = mode3;
				_parameters[4] = (parameters != null && parameters.Length > 4) ? parameters[4] : 0;
				_parameters[5] = (parameters != null && parameters.Length > 5) ? parameters[5] : 0;
				return;
			}
			if (type == BuildingType.Monitor)
			{
				// The monitor layout keeps the snapshot's own indices, with mode0 moved to index
				// 20. The fields are copied only when the snapshot holds a full 128-entry array;
				// otherwise the result is 128 zeros.
				_paramCount = kAddonParamsLength;
				if (_parameters == null || _parameters.Length < _paramCount)
				{
					_parameters = new int[_paramCount];
				}
				if (parameters != null && parameters.Length >= kAddonParamsLength)
				{
					_parameters[0] = parameters[0];
					_parameters[1] = parameters[1];
					_parameters[2] = parameters[2];
					_parameters[3] = parameters[3];
					_parameters[4] = parameters[4];
					_parameters[5] = parameters[5];
					_parameters[6] = parameters[6];
					_parameters[12] = parameters[12];
					_parameters[14] = parameters[14];
					_parameters[10] = parameters[10];
					_parameters[17] = parameters[17];
					_parameters[20] = mode0;
					_parameters[7] = parameters[7];
					_parameters[8] = parameters[8];
					_parameters[9] = parameters[9];
					_parameters[11] = parameters[11];
					_parameters[13] = parameters[13];
					_parameters[18] = parameters[18];
					_parameters[19] = parameters[19];
				}
				return;
			}
			if (type == BuildingType.Storage)
			{
				// The storage layout is bans at 0, the filtered flag at 1, and per-grid filters
				// from index 10. The loop stops at the shorter of the two arrays. For example, a
				// 130-entry snapshot copied into a new 110-entry array keeps only indices 10 to
				// 109.
				_paramCount = 110;
				if (_parameters == null || _parameters.Length < _paramCount)
				{
					_parameters = new int[_paramCount];
				}
				_parameters[0] = mode0;
				_parameters[1] = mode1;
				if (parameters != null)
				{
					for (int i = 10; i < parameters.Length && i < _parameters.Length; i++)
					{
						_parameters[i] = parameters[i];
					}
				}
				return;
			}
			if (type == BuildingType.BattleBase)
			{
				// This is the same layout as storage, except that index 2 takes parameters[0].
				// Indices 10 and up carry the filters and then the base settings block.
				_paramCount = 110;
				if (_parameters == null || _parameters.Length < _paramCount)
				{
					_parameters = new int[_paramCount];
				}
				_parameters[0] = mode0;
				_parameters[1] = mode1;
				if (parameters != null)
				{
					_parameters[2] = parameters[0];
					for (int i = 10; i < parameters.Length && i < _parameters.Length; i++)
					{
						_parameters[i] = parameters[i];
					}
				}
				return;
			}
			if (type == BuildingType.Tank)
			{
				// The tank layout holds the two switch states as 1 or -1, so 0 is left free to
				// mean "leave unchanged" when a tank is pasted.
				_paramCount = 2;
				if (_parameters == null || _parameters.Length < _paramCount)
				{
					_parameters = new int[_paramCount];
				}
				_parameters[0] = mode0;
				_parameters[1] = mode1;
				return;
			}
			if (type == BuildingType.Assembler)
			{
				// Index 0 carries the assembler's force-acceleration flag.
				_paramCount = 1;
				if (_parameters == null || _parameters.Length < _paramCount)
				{
					_parameters = new int[_paramCount];
				}
				_parameters[0] = parameters[0];
				return;
			}
			if (type == BuildingType.Inserter)
			{
				_paramCount = 1;
				if (_parameters == null || _parameters.Length < _paramCount)
				{
					_parameters = new int[_paramCount];
				}
				// Index 0 carries the inserter length. A null or empty snapshot leaves it zero.
				if (parameters != null && parameters.Length > 0)
					_parameters[0] = parameters[0];
				return;
			}
			if (type == BuildingType.Belt)
			{
				// A belt without a sign produces a count of 0. Any non-null caller array is kept
				// as it is, already cleared above.
				if (parameters == null || parameters.Length <= 0)
				{
					_paramCount = 0;
					if (_parameters == null)
					{
						_parameters = new int[0];
					}
				}
				else
				{
					// For a belt with a sign, index 0 is the sign icon id and index 1 is the
					// rounded sign number.
					_paramCount = 2;
					if (_parameters == null || _parameters.Length < _paramCount)
					{
						_parameters = new int[_paramCount];
					}
					_parameters[0] = (parameters.Length > 0) ? parameters[0] : 0;
					_parameters[1] = (parameters.Length > 1) ? parameters[1] : 0;
				}
				return;
			}
			if (type == BuildingType.Ejector)
			{
				// Index 0 holds the orbit id and index 1 holds the boost flag.
				_paramCount = 2;
				if (_parameters == null || _parameters.Length < _paramCount)
				{
					_parameters = new int[_paramCount];
				}
				_parameters[0] = mode0;
				_parameters[1] = mode1;
				return;
			}
			if (type == BuildingType.Lab)
			{
				_paramCount = 2;
				if (_parameters == null || _parameters.Length < _paramCount)
				{
					_parameters = new int[_paramCount];
				}
				_parameters[0] = mode0;
				_parameters[1] = mode1;
				return;
			}
			if (type == BuildingType.Station)
			{
				// The station array is never shorter than 2048. The count is the array's actual
				// length, so a longer caller array reports its full length.
				if (_parameters == null || _parameters.Length < kStationParamsLength)
				{
					_parameters = new int[kStationParamsLength];
				}
				_paramCount = _parameters.Length;
				if (parameters != null && parameters.Length >= kStationParamsLength)
				{
					// The station data is copied only from a full-length snapshot; otherwise the
					// cleared array is left as it is.
					Array.Copy(parameters, _parameters, kStationParamsLength);
				}
				return;
			}
			if (type == BuildingType.Dispenser)
			{
				// The dispenser layout is player mode, storage mode, energy per tick and the
				// auto-replenish flag at indices 0 to 3. The indexed checks inside always pass
				// once the length test holds.
				_paramCount = kAddonParamsLength;
				if (_parameters == null || _parameters.Length < _paramCount)
				{
					_parameters = new int[_paramCount];
				}
				if (parameters != null && parameters.Length >= kAddonParamsLength)
				{
					_parameters[0] = mode0;
					_parameters[1] = mode1;
					_parameters[2] = (parameters.Length > 2) ? parameters[2] : 0;
					_parameters[3] = (parameters.Length > 3) ? parameters[3] : 0;
				}
				return;
			}
			if (type == BuildingType.Turret)
			{
				// Turret modes go to indices 1–4 and index 0 stays zero. FromParamsArray reads
				// them back from the same offsets.
				_paramCount = kAddonParamsLength;
				if (_parameters == null || _parameters.Length < _paramCount)
				{
					_parameters = new int[_paramCount];
				}
				_parameters[1] = mode0;
				_parameters[2] = mode1;
				_parameters[3] = mode2;
				_parameters[4] = mode3;
				return;
			}
			// Each of these types carries a single setting in index 0.
			if (type == BuildingType.Gamma || 
				type == BuildingType.ArtifacialStar ||
				type == BuildingType.Geothermal ||
				type == BuildingType.Exchanger ||
				type == BuildingType.Silo)
			{
				_paramCount = 1;
				if (_parameters == null || _parameters.Length < _paramCount)
				{
					_parameters = new int[_paramCount];
				}
				_parameters[0] = mode0;
				return;
			}
			// Any other type, including Other and None, reports zero entries.
			_paramCount = 0;
		}
	}

	/// <summary>
	/// Reverses ToParamsArray for the current type, rebuilding the mode fields and parameters from
	/// a flat array. All four modes and parameters are reset first, so the result depends only on
	/// type and the input. A null input only allocates zero-filled arrays for inserter, belt,
	/// monitor, dispenser, turret, station and assembler.
	/// </summary>
	public void FromParamsArray(int[] _parameters)
	{
		mode0 = 0;
		mode1 = 0;
		mode2 = 0;
		mode3 = 0;
		parameters = null;
		// Every path in this null branch returns, so the code after the outer if/else runs only
		// with a non-null array.
		if (_parameters == null)
		{
			if (type == BuildingType.Inserter)
			{
				parameters = new int[1];
				return;
			}
			if (type == BuildingType.Belt)
			{
				parameters = new int[2];
				return;
			}
			if (type == BuildingType.Monitor ||
				type == BuildingType.Dispenser ||
				type == BuildingType.Turret)
			{
				parameters = new int[kAddonParamsLength];
				return;
			}
			if (type == BuildingType.Station)
			{
				parameters = new int[kStationParamsLength];
				return;
			}
			if (type == BuildingType.Assembler)
			{
				parameters = new int[1];
				return;
			}
			return;
		}
		else
		{
			// This reverses the splitter layout. The modes are read only when all four flag
			// entries exist.
			if (type == BuildingType.Splitter)
			{
				parameters = new int[12];
				if (_parameters.Length >= 4)
				{
					mode0 = _parameters[0];
					mode1 = _parameters[1];
					mode2 = _parameters[2];
					mode3 = _parameters[3];
				}
				parameters[4] = ((_parameters != null && _parameters.Length > 4) ? _parameters[4] : 0);
				parameters[5] = ((_parameters != null && _parameters.Length > 5) ? _parameters[5] : 0);
				return;
			}
			if (type == BuildingType.Monitor)
			{
				// parameters was reset to null above, so a new 128-entry array is always allocated
				// here. It is filled only from a full-length input, and index 20 goes back into
				// mode0.
				if (parameters == null)
				{
					parameters = new int[kAddonParamsLength];
				}
				if (_parameters.Length >= kAddonParamsLength)
				{
					parameters[0] = _parameters[0];
					parameters[1] = _parameters[1];
					parameters[2] = _parameters[2];
					parameters[3] = _parameters[3];
					parameters[4] = _parameters[4];
					parameters[5] = _parameters[5];
					parameters[6] = _parameters[6];
					parameters[12] = _parameters[12];
					parameters[14] = _parameters[14];
					parameters[10] = _parameters[10];
					parameters[17] = _parameters[17];
					mode0 = _parameters[20];
					parameters[7] = _parameters[7];
					parameters[8] = _parameters[8];
					parameters[9] = _parameters[9];
					parameters[11] = _parameters[11];
					parameters[13] = _parameters[13];
					parameters[18] = _parameters[18];
					parameters[19] = _parameters[19];
				}
				return;
			}
			if (type == BuildingType.Storage)
			{
				// Storage reads its bans and filtered flag from 0 and 1. parameters is created
				// only when the input has more than 10 entries, with the same length as the input,
				// so indices 0–9 stay zero and filters keep their offsets.
				if (_parameters.Length != 0)
				{
					mode0 = _parameters[0];
				}
				if (_parameters.Length > 1)
				{
					mode1 = _parameters[1];
				}
				if (_parameters.Length > 10)
				{
					parameters = new int[_parameters.Length];
					for (int i = 10; i < _parameters.Length; i++)
					{
						parameters[i] = _parameters[i];
					}
				}
				return;
			}
			if (type == BuildingType.BattleBase)
			{
				if (_parameters.Length != 0)
				{
					mode0 = _parameters[0];
				}
				if (_parameters.Length > 1)
				{
					mode1 = _parameters[1];
				}
				if (_parameters.Length > 10)
				{
					parameters = new int[_parameters.Length];
					for (int i = 10; i < _parameters.Length; i++)
					{
						parameters[i] = _parameters[i];
					}
				}
				return;
			}
			// A tank with fewer than two entries keeps both modes at 0. Control then passes
			// through the type checks below, none of which matches Tank.
			if (type == BuildingType.Tank && _parameters.Length >= 2)
			{
				mode0 = _parameters[0];
				mode1 = _parameters[1];
			}
		}
		// Assembler, inserter, belt and the later types skip the earlier branches and are handled
		// from here on.
		if (type == BuildingType.Assembler)
		{
			if (parameters == null)
			{
				parameters = new int[1];
			}
			if (_parameters.Length >= 1)
			{
				parameters[0] = _parameters[0];
			}
		}
		if (type == BuildingType.Inserter)
		{
			// An inserter always gets a one-entry array, and the length is copied when one is
			// present.
			parameters = new int[1];
			if (_parameters.Length >= 1)
			{
				parameters[0] = _parameters[0];
				return;
			}
		}
		else if (type == BuildingType.Belt)
		{
			// A belt always gets two entries, so a missing sign reads back as icon 0 and number 0.
			parameters = new int[2];
			if (_parameters.Length >= 1)
			{
				parameters[0] = _parameters[0];
			}
			if (_parameters.Length >= 2)
			{
				parameters[1] = _parameters[1];
				return;
			}
		}
		else
		{
			// An ejector takes the orbit and the boost flag from entries 0 and 1, and reads each
			// only if it exists.
			if (type == BuildingType.Ejector)
			{
				if (_parameters.Length >= 1)
				{
					mode0 = _parameters[0];
				}
				if (_parameters.Length >= 2)
				{
					mode1 = _parameters[1];
					return;
				}
			}
			else if (type == BuildingType.Lab)
			{
				// A lab reads both modes only together, when at least two entries exist.
				if (_parameters.Length >= 2)
				{
					mode0 = _parameters[0];
					mode1 = _parameters[1];
					return;
				}
			}
			else if (type == BuildingType.Station)
			{
				// A station always ends with a fresh 2048-entry array, which stays all zero unless
				// the input is full length.
				parameters = new int[kStationParamsLength];
				if (_parameters.Length >= kStationParamsLength)
				{
					Array.Copy(_parameters, parameters, parameters.Length);
					return;
				}
			}
			else
			{
				if (type == BuildingType.Dispenser)
				{
					// The whole input, up to 128 entries, is copied. Energy and auto-replenish
					// therefore stay at indices 2 and 3, where PasteToFactoryObject reads them.
					parameters = new int[kAddonParamsLength];
					if (_parameters.Length >= 2)
					{
						mode0 = _parameters[0];
						mode1 = _parameters[1];
					}
					Array.Copy(_parameters, parameters, (parameters.Length < _parameters.Length) ? parameters.Length : _parameters.Length);
					return;
				}
				if (type == BuildingType.Turret)
				{
					// The turret modes come from indices 1–4, matching where ToParamsArray writes
					// them.
					parameters = new int[kAddonParamsLength];
					if (_parameters.Length >= 2)
					{
						mode0 = _parameters[1];
						mode1 = _parameters[2];
						mode2 = _parameters[3];
						mode3 = _parameters[4];
						return;
					}
				}
				else
				{
					if (type == BuildingType.Splitter)
					{
						parameters = new int[12];
						if (_parameters.Length >= 4)
						{
							mode0 = _parameters[0];
							mode1 = _parameters[1];
							mode2 = _parameters[2];
							mode3 = _parameters[3];
						}
						parameters[4] = ((_parameters.Length > 4) ? _parameters[4] : 0);
						parameters[5] = ((_parameters.Length > 5) ? _parameters[5] : 0);
						return;
					}
					// Gamma, ArtifacialStar, Exchanger and Silo each read one value into mode0.
					if (type == BuildingType.Gamma)
					{
						if (_parameters.Length >= 1)
						{
							mode0 = _parameters[0];
							return;
						}
					}
					else if (type == BuildingType.ArtifacialStar)
					{
						if (_parameters.Length >= 1)
						{
							mode0 = _parameters[0];
							return;
						}
					}
					else
					{
						if (type == BuildingType.Exchanger)
						{
							if (_parameters.Length >= 1)
							{
								mode0 = _parameters[0];
								return;
							}
						}
						else if (type == BuildingType.Silo)
						{
							if (_parameters.Length >= 1)
							{
								mode0 = _parameters[0];
								return;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Fills the snapshot from a live entity (positive id) or a prebuild (negated id). It returns
	/// false and leaves the snapshot empty when the id matches neither pool or when the entity's
	/// model is missing. copyAllSettings lets a collecting station export its storage, slot and
	/// settings data; otherwise those entries stay zero.
	/// </summary>
	public bool CopyFromFactoryObject(int objectId, PlanetFactory factory, bool copyInserters = true, bool copyAllSettings = false)
	{
		this.SetEmpty();
		int num = objectId;
		int num2 = -objectId;
		EntityData[] entityPool = factory.entityPool;
		PrebuildData[] prebuildPool = factory.prebuildPool;
		FactorySystem factorySystem = factory.factorySystem;
		FactoryStorage factoryStorage = factory.factoryStorage;
		DefenseSystem defenseSystem = factory.defenseSystem;
		ConstructionSystem constructionSystem = factory.constructionSystem;
		PowerSystem powerSystem = factory.powerSystem;
		SplitterComponent[] splitterPool = factory.cargoTraffic.splitterPool;
		MonitorComponent[] monitorPool = factory.cargoTraffic.monitorPool;
		SpeakerComponent[] speakerPool = factory.digitalSystem.speakerPool;

		// Requiring the stored id to equal the index skips pool slots that are not in use.
		if (num > 0 && entityPool[num].id == num) // entity
		{

			type = BuildingType.Other;

			itemId = entityPool[num].protoId;
			modelIndex = entityPool[num].modelIndex;

			// The rotation is made relative to the local surface frame at the entity's position,
			// and only the yaw is kept.
			yaw = (Quaternion.Inverse(Maths.SphericalRotation(entityPool[num].pos, 0f)) * entityPool[num].rot).eulerAngles.y;
			// The yaw is snapped to a multiple of 3 degrees. For example, 47.2 gives 47.2 / 3 =
			// 15.73, which rounds to 16, for a yaw of 48.
			yaw = Mathf.Round(yaw / 3f) * 3f;

			ModelProto modelProto = LDB.models.Select(modelIndex);
			if (modelProto == null) { this.SetEmpty(); return false; }
			var prefabDesc = modelProto.prefabDesc;

			// The component checks below run in sequence without else. A later matching component
			// replaces type and may overwrite modes and parameters set by an earlier one.
			if (entityPool[num].minerId != 0 && !prefabDesc.isVeinCollector)
			{
				type = BuildingType.Miner;
			}

			int num3 = entityPool[num].splitterId;
			if (num3 != 0)
			{
				type = BuildingType.Splitter;
				filterId = (int)splitterPool[num3].outFilter;
				// When input priority is on, the mode flag is set for the belt (A–D) that matches
				// input0. Output priority sets a flag for output0 the same way, so up to two flags
				// can be 1.
				if (splitterPool[num3].inPriority)
				{
					int input = splitterPool[num3].input0;
					if (input == splitterPool[num3].beltA) mode0 = 1;
					else if (input == splitterPool[num3].beltB) mode1 = 1;
					else if (input == splitterPool[num3].beltC) mode2 = 1;
					else if (input == splitterPool[num3].beltD) mode3 = 1;
				}
				if (splitterPool[num3].outPriority)
				{
					int output = splitterPool[num3].output0;
					if (output == splitterPool[num3].beltA) mode0 = 1;
					else if (output == splitterPool[num3].beltB) mode1 = 1;
					else if (output == splitterPool[num3].beltC) mode2 = 1;
					else if (output == splitterPool[num3].beltD) mode3 = 1;
				}
				// 从分拣器中把预设配置拷贝过来
				parameters = new int[12];
				parameters[4] = (int)splitterPool[num3].prioritySlotPresets;
				parameters[5] = (int)splitterPool[num3].outFilterPreset;
			}

			int num4 = entityPool[num].monitorId;
			if (num4 != 0)
			{
				// Monitor fields are stored at fixed indices: belt and offset at 0–1, cargo and
				// period at 2–3, the pass operator and colours at 4–6, the alarm mode at 12, the
				// filter at 14, and the warning mode and signal at 10 and 17. The spawn operator
				// goes to mode0.
				type = BuildingType.Monitor;
				mode0 = monitorPool[num4].spawnItemOperator;
				parameters = new int[kAddonParamsLength];
				parameters[0] = monitorPool[num4].targetBeltId;
				parameters[1] = monitorPool[num4].offset;
				parameters[2] = monitorPool[num4].targetCargoBytes;
				parameters[3] = monitorPool[num4].curPeriodTickCount;
				parameters[5] = monitorPool[num4].passColorId;
				parameters[6] = monitorPool[num4].failColorId;
				parameters[4] = monitorPool[num4].passOperator;
				parameters[12] = monitorPool[num4].alarmMode;
				parameters[14] = monitorPool[num4].cargoFilter;
				parameters[10] = monitorPool[num4].systemWarningMode;
				parameters[17] = monitorPool[num4].systemWarningSignalId;
				int num5 = entityPool[num].speakerId;
				if (num5 != 0)
				{
					parameters[7] = speakerPool[num5].tone;
					parameters[8] = speakerPool[num5].volume;
					parameters[9] = speakerPool[num5].pitch;
					parameters[11] = (speakerPool[num5].repeat ? 1 : 0);
					// The speaker length is scaled by 10000 and the falloff radii by 10, then
					// rounded to ints. Paste divides them back. For example, a length of 0.25 is
					// stored as 2500.
					parameters[13] = Mathf.RoundToInt(speakerPool[num5].length * 10000f);
					parameters[18] = Mathf.RoundToInt(speakerPool[num5].falloffRadius0 * 10f);
					parameters[19] = Mathf.RoundToInt(speakerPool[num5].falloffRadius1 * 10f);
				}
			}

			int num6 = entityPool[num].storageId;
			int num7 = entityPool[num].battleBaseId;
			// 如果有建造机，那么则视为基地
			if (num6 != 0 && num7 == 0)
			{
				// A storage that also has a battle base is handled by the next branch instead. Any
				// positive storage type is normalised to 9, because paste only tests whether mode1
				// is zero.
				type = BuildingType.Storage;
				StorageComponent storageComponent = factoryStorage.storagePool[num6];
				mode0 = storageComponent.bans;
				mode1 = (int)storageComponent.type;
				if (mode1 > 0)
				{
					mode1 = 9;
					// The array holds 10 header entries plus one filter per grid, and is never
					// shorter than 110. A size of 30 gives 40, which is raised to 110; a size of
					// 120 gives 130.
					int num8 = 10 + storageComponent.size;
					if (num8 < 110)
					{
						num8 = 110;
					}
					parameters = new int[num8];
					for (int i = 0; i < storageComponent.size; i++)
					{
						parameters[10 + i] = storageComponent.grids[i].filter;
					}
				}
			}

			if (num7 != 0)
			{
				// The base reuses the storage layout and then puts its own settings right after
				// the filters. This branch allocates a fixed 110 entries, so offset plus 7 plus
				// the fighter count has to fit within 110.
				type = BuildingType.BattleBase;
				StorageComponent storageComponent = factoryStorage.storagePool[num6];
				BattleBaseComponent battleBaseComponent = defenseSystem.battleBases.buffer[num7];
				ConstructionModuleComponent constructionModule = battleBaseComponent.constructionModule;
				CombatModuleComponent combatModule = battleBaseComponent.combatModule;
				int num8 = (int)powerSystem.consumerPool[battleBaseComponent.pcId].workEnergyPerTick;
				parameters = new int[110];
				mode0 = storageComponent.bans;
				mode1 = (int)storageComponent.type;
				int offset;
				if (mode1 > 0)
				{
					mode1 = 9;
					for (int i = 0; i < storageComponent.size; i++)
					{
						parameters[10 + i] = storageComponent.grids[i].filter;
					}
					// For example, a filtered base of size 40 gets offset 50. Energy then goes at
					// 50, the four module flags and auto-pick at 51–55, drone priority at 56, and
					// fighter item ids from 57.
					offset = 10 + storageComponent.size;
				}
				else
				{
					offset = 10;
				}
				parameters[offset] = num8;
				parameters[offset + 1] = battleBaseComponent.autoPickEnabled ? 1 : 0;
				parameters[offset + 2] = combatModule.autoReplenishFleet ? 1 : 0;
				parameters[offset + 3] = combatModule.moduleEnabled ? 1 : 0;
				parameters[offset + 4] = constructionModule.autoReconstruct ? 1 : 0;
				parameters[offset + 5] = constructionModule.droneEnabled ? 1 : 0;
				float num9 = constructionModule.dronePriorConstructRatio;
				// The construction ratio is bucketed: below 0.25 gives 0, below 0.75 gives 1, and
				// anything else gives 2. Paste divides by 2, so the values come back as 0, 0.5 or
				// 1.
				parameters[offset+6] = num9 < 0.25 ? 0 : num9 < 0.75 ? 1 : 2;

				ModuleFighter[] fighters = combatModule.moduleFleets[0].fighters;
				for (int i = 0; i < fighters.Length; i++)
				{
					parameters[offset + 7 + i] = fighters[i].itemId;
				}
			}

			int num10 = entityPool[num].tankId;
			if (num10 != 0)
			{
				type = BuildingType.Tank;
				// Switches are stored as 1 or -1 rather than 1 or 0, so that paste can tell a set
				// state from an unset 0.
				mode0 = (factoryStorage.tankPool[num10].outputSwitch ? 1 : -1);
				mode1 = (factoryStorage.tankPool[num10].inputSwitch ? 1 : -1);
			}

			int num11 = entityPool[num].assemblerId;
			if (num11 != 0)
			{
				type = BuildingType.Assembler;
				recipeId = factorySystem.assemblerPool[num11].recipeId;
				recipeType = factorySystem.assemblerPool[num11].recipeType;
				parameters = new int[1];
				parameters[0] = factorySystem.assemblerPool[num11].forceAccMode ? 1 : 0;
			}

			int num12 = entityPool[num].inserterId;
			if (num12 != 0)
			{
				type = BuildingType.Inserter;
				// Inserter orientation comes from its endpoints, so the yaw is cleared. The 200000
				// default is used only when the item proto is missing.
				yaw = 0f;
				filterId = factorySystem.inserterPool[num12].filter;
				parameters = new int[1];

				int defaultSTT = 200000;
				ItemProto inserterProto = LDB.items.Select(itemId);
				if (inserterProto != null)
				{
					defaultSTT = inserterProto.prefabDesc.inserterSTT;
				}
				// The speed is the inserter's stt divided by its item's base STT, rounded to the
				// nearest whole number by adding a quarter before the integer division. For
				// example, with a base of 200000, an stt of 400000 gives 450000 / 200000 = 2.
				int speed = (factorySystem.inserterPool[num12].stt + defaultSTT / 4) / defaultSTT;
				parameters[0] = speed;
			}

			int num13 = entityPool[num].beltId;
			if (num13 != 0)
			{
				type = BuildingType.Belt;
				yaw = 0f;
				recipeId = 0;
				filterId = 0;
				// A belt with no sign icon stores null parameters. ToParamsArray then emits zero
				// entries for it, and CopiedTipText returns null.
				uint iconId = factory.entitySignPool[num].iconId0;
				if (iconId == 0U)
				{
					parameters = null;
				}
				else
				{
					parameters = new int[2];
					parameters[0] = (int)iconId;
					// The sign count is rounded to the nearest int by adding 0.5 before the cast.
					parameters[1] = (int)(factory.entitySignPool[num].count0 + 0.5f);
				}
			}

			int num14 = entityPool[num].ejectorId;
			if (num14 != 0)
			{
				type = BuildingType.Ejector;
				mode0 = factorySystem.ejectorPool[num14].orbitId;
				mode1 = (factorySystem.ejectorPool[num14].boost ? 1 : 0);
			}

			int num15 = entityPool[num].labId;
			if (num15 != 0)
			{
				type = BuildingType.Lab;
				// mode0 becomes 2 for research mode and 1 for a positive recipe, and otherwise
				// stays 0. mode1 holds force-acceleration for each of these modes.
				if (factorySystem.labPool[num15].researchMode)
				{
					mode0 = 2;
				}
				else
				{
					if (factorySystem.labPool[num15].recipeId > 0)
					{
						recipeId = factorySystem.labPool[num15].recipeId;
						recipeType = ERecipeType.Research;
						mode0 = 1;
					}
				}
				mode1 = (factorySystem.labPool[num15].forceAccMode ? 1 : 0);
			}

			int num16 = entityPool[num].stationId;
			if (num16 != 0)
			{
				StationComponent stationComponent = factory.transport.stationPool[num16];
				if (stationComponent != null)
				{
					// Storage entry j fills indices 6j to 6j+4: item, local logic, remote logic,
					// max and keep mode. For example, storage 2 starts at index 12.
					type = BuildingType.Station;
					int num17 = kStationParamsLength;
					parameters = new int[num17];
					int num18 = 0;
					for (int j = 0; j < stationComponent.storage.Length; j++)
					{
						if (!stationComponent.isCollector || copyAllSettings)
						{
							parameters[num18 + j * 6] = stationComponent.storage[j].itemId;
							parameters[num18 + j * 6 + 1] = (int)stationComponent.storage[j].localLogic;
							parameters[num18 + j * 6 + 2] = (int)stationComponent.storage[j].remoteLogic;
							parameters[num18 + j * 6 + 3] = stationComponent.storage[j].max;
							parameters[num18 + j * 6 + 4] = stationComponent.storage[j].keepMode;
						}
					}
					num18 += 192;
					for (int k = 0; k < stationComponent.slots.Length; k++)
					{
						if (!stationComponent.isCollector || copyAllSettings)
						{
							parameters[num18 + k * 4] = (int)stationComponent.slots[k].dir;
							parameters[num18 + k * 4 + 1] = stationComponent.slots[k].storageIdx;
						}
					}
					num18 += kAddonParamsLength;
					// For a collector copied without copyAllSettings the settings block stays
					// zero. Its energy entry at 320 is then 0, and both CanPasteToFactoryObject
					// and PasteToFactoryObject reject it for a live station.
					if (!stationComponent.isCollector || copyAllSettings)
					{
						parameters[num18] = (int)powerSystem.consumerPool[stationComponent.pcId].workEnergyPerTick;
						// Drone range is stored times 1e8 and ship range divided by 100, both
						// rounded half away from zero. The boolean settings use 1 or -1.
						parameters[num18 + 1] = _round2int(stationComponent.tripRangeDrones * 1E+08);
						parameters[num18 + 2] = _round2int(stationComponent.tripRangeShips / 100.0);
						parameters[num18 + 3] = (stationComponent.includeOrbitCollector ? 1 : -1);
						parameters[num18 + 4] = _round2int(stationComponent.warpEnableDist);
						parameters[num18 + 5] = (stationComponent.warperNecessary ? 1 : -1);
						parameters[num18 + 6] = stationComponent.deliveryDrones;
						parameters[num18 + 7] = stationComponent.deliveryShips;
						parameters[num18 + 8] = stationComponent.pilerCount;
						if (stationComponent.isVeinCollector)
						{
							parameters[num18 + 9] = factory.factorySystem.minerPool[stationComponent.minerId].speed;
						}
						parameters[num18 + 10] = (stationComponent.droneAutoReplenish ? 1 : 0);
						parameters[num18 + 11] = (stationComponent.shipAutoReplenish ? 1 : 0);
					}
					num18 += 64;
				}
			}

			int num19 = entityPool[num].dispenserId;
				if (num19 != 0)
				{
					// The dispenser keeps its two modes in mode0 and mode1, its filter in
					// filterId, and its energy and auto-replenish at parameters 2 and 3.
					type = BuildingType.Dispenser;
					var dispenserPool = factory.transport.dispenserPool;
					parameters = new int[kAddonParamsLength];
					mode0 = (int)dispenserPool[num19].playerMode;
					mode1 = (int)dispenserPool[num19].storageMode;
					filterId = dispenserPool[num19].filter;
					DispenserComponent dispenserComponent = factory.transport.dispenserPool[num19];
					parameters[2] = (int)powerSystem.consumerPool[dispenserComponent.pcId].workEnergyPerTick;
					parameters[3] = (dispenserComponent.courierAutoReplenish ? 1 : 0);
				}

				int num20 = entityPool[num].turretId;
				if (num20 != 0)
				{
					// The turret group goes in mode0 and the layer settings in mode1.
					type = BuildingType.Turret;
					TurretComponent[] buffer = defenseSystem.turrets.buffer;
					mode0 = buffer[num20].group;
					mode1 = (int)buffer[num20].vsSettings;
				}

				int num21 = entityPool[num].powerGenId;
				// The three generator checks are independent, so the last one that matches sets
				// both type and mode0.
				if (num21 != 0)
				{
				// 宇宙射线采集器
				if (powerSystem.genPool[num21].gamma)
					{
						type = BuildingType.Gamma;
						mode0 = powerSystem.genPool[num21].productId;
					}
				// 反物质火电
				if (powerSystem.genPool[num21].fuelMask == 4)
					{
						type = BuildingType.ArtifacialStar;
						mode0 = (powerSystem.genPool[num21].boost ? 1 : 0);
					}
				// 地热发电
				if (powerSystem.genPool[num21].geothermal)
				{
					type = BuildingType.Geothermal;
					mode0 = powerSystem.genPool[num21].baseRuinId;
				}
			}

			int num22 = entityPool[num].powerExcId;
				if (num22 != 0)
				{
					type = BuildingType.Exchanger;
					// The exchanger's targetState is rounded to an int. Paste clamps it to the
					// range -1 to 1.
					mode0 = Mathf.RoundToInt(powerSystem.excPool[num22].targetState);
				}

				int num23 = entityPool[num].siloId;
				if (num23 != 0)
				{
					type = BuildingType.Silo;
					mode0 = (factorySystem.siloPool[num23].boost ? 1 : 0);
				}

				// Inserter connections are recorded only for buildings that are neither belts nor
				// inserters and that have slot poses. num12 and num13 are the inserter and belt
				// component ids read above.
				if (copyInserters && num13 == 0 && num12 == 0 && prefabDesc.slotPoses != null && prefabDesc.slotPoses.Length != 0)
				{
					this.CopyInserters(objectId, factory);
				}
				return true;
		}
		else if (num2 > 0 && prebuildPool[num2].id == num2) // prebuild
		{

			// For a prebuild, the type comes from the model's prefab flags, since there are no
			// components yet. The else-if chain means the first matching flag wins, unlike the
			// entity path.
			type = BuildingType.None;

			itemId = prebuildPool[num2].protoId;
			modelIndex = prebuildPool[num2].modelIndex;

			yaw = (Quaternion.Inverse(Maths.SphericalRotation(prebuildPool[num2].pos, 0f)) * prebuildPool[num2].rot).eulerAngles.y;
			yaw = Mathf.Round(yaw / 3f) * 3f;

			recipeId = prebuildPool[num2].recipeId;
			filterId = prebuildPool[num2].filterId;

			RecipeProto recipeProto = LDB.recipes.Select(recipeId);
			if (recipeProto != null)
			{
				recipeType = recipeProto.Type;
			}

			ItemProto itemProto = LDB.items.Select(itemId);
			ModelProto modelProto = LDB.models.Select(modelIndex);
			// If the item or model cannot be found, control falls through to the end, which
			// empties the snapshot and returns false.
			if (itemProto != null && modelProto != null)
			{
				var prefabDesc = modelProto.prefabDesc;

				type = BuildingType.Other;

				if (prefabDesc.minerType != EMinerType.None && !prefabDesc.isVeinCollector)
				{
					type = BuildingType.Miner;
					filterId = 0;
				}
				else if (prefabDesc.isSplitter)
				{
					type = BuildingType.Splitter;
				}
				else if (prefabDesc.isMonitor)
				{
					type = BuildingType.Monitor;
				}
				else if (prefabDesc.isStorage && !prefabDesc.isBattleBase)
				{
					type = BuildingType.Storage;
				}
				else if (prefabDesc.isBattleBase)
				{
					type = BuildingType.BattleBase;
				}
				else if (prefabDesc.isTank)
				{
					type = BuildingType.Tank;
				}
				else if (prefabDesc.isAssembler)
				{
					type = BuildingType.Assembler;
					// A recipe whose type does not fit this assembler is dropped, so the snapshot
					// never carries a recipe the building cannot run.
					if (recipeType != 0 && recipeType != prefabDesc.assemblerRecipeType)
					{
						recipeType = ERecipeType.None;
						recipeId = 0;
					}
				}
				else if (prefabDesc.isInserter)
				{
					type = BuildingType.Inserter;
					yaw = 0f;
				}
				else if (prefabDesc.isBelt)
				{
					type = BuildingType.Belt;
					yaw = 0f;
					parameters = null;
				}
				else if (prefabDesc.isEjector)
				{
					type = BuildingType.Ejector;
				}
				else if (prefabDesc.isLab)
				{
					type = BuildingType.Lab;
					if (recipeId > 0)
					{
						recipeType = ERecipeType.Research;
					}
				}
				else if (prefabDesc.isStation)
				{
					type = BuildingType.Station;
					// A collecting station prebuild returns at once with null parameters, so no
					// array parsing and no inserter copy takes place.
					if (prefabDesc.isCollectStation)
					{
						parameters = null;
						return true;
					}
					if (prebuildPool[num2].isDestroyed)
					{
						filterId = 0;
					}
				}
				else if (prefabDesc.isDispenser)
				{
					type = BuildingType.Dispenser;
				}
				else if (prefabDesc.isTurret)
				{
					type = BuildingType.Turret;
				}
				else if (prefabDesc.gammaRayReceiver)
				{
					type = BuildingType.Gamma;
				}
				else if (prefabDesc.fuelMask == 4)
				{
					type = BuildingType.ArtifacialStar;
				}
				else if (prefabDesc.isPowerExchanger)
				{
					type = BuildingType.Exchanger;
				}
				else if (prefabDesc.isSilo)
				{
					type = BuildingType.Silo;
				}

				// The stored prebuild array is decoded using the type just chosen, so the branch
				// above has to run first.
				FromParamsArray(prebuildPool[num2].parameters);

				if (copyInserters && !prefabDesc.isBelt && !prefabDesc.isInserter
					&& prefabDesc.slotPoses != null && prefabDesc.slotPoses.Length != 0)
				{
					this.CopyInserters(objectId, factory);
				}

				return true;
			}
		}
		// This is reached when the id matches neither a live entity nor a prebuild, or when a
		// prebuild's item or model is missing.
		this.SetEmpty();
		return false;
	}

	/// <summary>
	/// Applies the snapshot to an entity or prebuild and returns true when it wrote something. Each
	/// entity branch needs both the matching component and a matching type. Most of them return
	/// right away, but the assembler, lab, station and gamma branches can fall through when nothing
	/// changes. On a prebuild it stores recipeId, filterId and the flat array, and it may update
	/// this snapshot's recipeType.
	/// </summary>
	public bool PasteToFactoryObject(int objectId, PlanetFactory factory)
	{
		int num = objectId;
		int num2 = -objectId;
		Player mainPlayer = factory.gameData.mainPlayer;
		GameHistoryData history = factory.gameData.history;
		EntityData[] entityPool = factory.entityPool;
		PrebuildData[] prebuildPool = factory.prebuildPool;
		FactorySystem factorySystem = factory.factorySystem;
		FactoryStorage factoryStorage = factory.factoryStorage;
		DefenseSystem defenseSystem = factory.defenseSystem;
		ConstructionSystem constructionSystem = factory.constructionSystem;
		PowerSystem powerSystem = factory.powerSystem;
		SignData[] entitySignPool = factory.entitySignPool;
		SplitterComponent[] splitterPool = factory.cargoTraffic.splitterPool;
		MonitorComponent[] monitorPool = factory.cargoTraffic.monitorPool;
		SpeakerComponent[] speakerPool = factory.digitalSystem.speakerPool;

		if (num > 0 && entityPool[num].id == num) // entity
		{
			int num3 = entityPool[num].splitterId;
			if (num3 != 0 && this.type == BuildingType.Splitter)
			{
				// The presets are written before the priorities, because a filterId of 0 falls
				// back to the preset just written.
				if (this.parameters != null && this.parameters.Length > 4)
				{
					splitterPool[num3].prioritySlotPresets = (byte)this.parameters[4];
				}
				if (this.parameters != null && this.parameters.Length > 5)
				{
					splitterPool[num3].outFilterPreset = this.parameters[5];
				}
				// Priority is only ever switched on here. A flag of 0 leaves the existing priority
				// on that side unchanged.
				int filter = (this.filterId == 0) ? splitterPool[num3].outFilterPreset : this.filterId;
				if (this.mode0 == 1)
				{
					splitterPool[num3].SetPriority(0, true, filter);
				}
				if (this.mode1 == 1)
				{
					splitterPool[num3].SetPriority(1, true, filter);
				}
				if (this.mode2 == 1)
				{
					splitterPool[num3].SetPriority(2, true, filter);
				}
				if (this.mode3 == 1)
				{
					splitterPool[num3].SetPriority(3, true, filter);
				}
				return true;
			}

			int num4 = entityPool[num].monitorId;
			// The monitor branch applies only a monitor snapshot carrying a full
			// addon-length parameters array.
			if (num4 != 0 && this.type == BuildingType.Monitor && this.parameters != null && this.parameters.Length >= kAddonParamsLength)
			{
				// The spawn operator is applied only when sandbox tools are on; otherwise it is
				// forced to 0.
				monitorPool[num4].SetSpawnOperator(GameMain.sandboxToolsEnabled ? ((byte)this.mode0) : (byte)0);
				monitorPool[num4].SetTargetCargoBytes(this.parameters[2]);
				monitorPool[num4].SetPeriodTickCount(this.parameters[3]);
				monitorPool[num4].passColorId = (byte)this.parameters[5];
				monitorPool[num4].failColorId = (byte)this.parameters[6];
				monitorPool[num4].SetMonitorMode((byte)this.parameters[12]);
				monitorPool[num4].SetPassOperator((byte)this.parameters[4]);
				monitorPool[num4].SetCargoFilter(this.parameters[14]);
				monitorPool[num4].SetSystemWarningMode(this.parameters[10]);
				monitorPool[num4].SetSystemWarningSignalId(this.parameters[17]);
				int num5 = entityPool[num].speakerId;
				if (num5 != 0)
				{
					speakerPool[num5].SetTone(this.parameters[7]);
					speakerPool[num5].SetVolume(this.parameters[8]);
					speakerPool[num5].SetPitch(this.parameters[9]);
					// These reverse the scaling used on copy: 2500 × 0.0001 = 0.25 seconds of
					// length, and 35 × 0.1 = 3.5 for a radius.
					speakerPool[num5].SetLength(this.parameters[13] * 0.0001f);
					speakerPool[num5].SetRepeat(this.parameters[11] == 1);
					speakerPool[num5].SetFalloffRadius(this.parameters[18] * 0.1f, this.parameters[19] * 0.1f);
				}
				return true;
			}

			int num6 = entityPool[num].storageId;
			// Storage needs the same item id, so the filter offsets and grid count match the box
			// they came from.
			if (num6 != 0 && this.type == BuildingType.Storage && entityPool[num].protoId == this.itemId)
			{
				StorageComponent storageComponent = factoryStorage.storagePool[num6];
				storageComponent.SetBans(this.mode0);
				// mode1 of 0 clears every grid filter and returns the box to the default type. Any
				// non-zero value makes the box filtered.
				if (this.mode1 == 0)
				{
					for (int i = 0; i < storageComponent.size; i++)
					{
						storageComponent.SetFilter(i, 0);
					}
					storageComponent.type = EStorageType.Default;
				}
				else
				{
					storageComponent.type = EStorageType.Filtered;
					for (int j = 0; j < storageComponent.size; j++)
					{
						int num7 = 10 + j;
						if (this.parameters.Length > num7)
						{
							int num8 = this.parameters[num7];
							// A filter is set only for an item whose stack count is positive, and
							// only on a grid that is empty or already holds that item. A grid that
							// holds something else keeps its current filter.
							if (StorageComponent.itemStackCount[num8] > 0 && (storageComponent.grids[j].count == 0 || storageComponent.grids[j].itemId == 0 || storageComponent.grids[j].itemId == num8))
							{
								storageComponent.SetFilter(j, num8);
							}
						}
					}
				}
				// Listeners are told about the change once, after all filters are set.
				storageComponent.NotifyStorageChange();
				return true;
			}

			int num9 = entityPool[num].battleBaseId;
			if (num9 != 0 && this.type == BuildingType.BattleBase && this.parameters != null)
			{
				StorageComponent storageComponent = factoryStorage.storagePool[num6];
				BattleBaseComponent battleBaseComponent = defenseSystem.battleBases.buffer[num9];
				ConstructionModuleComponent constructionModule = battleBaseComponent.constructionModule;
				CombatModuleComponent combatModule = battleBaseComponent.combatModule;
				storageComponent.SetBans(this.mode0);
				int offset;
				if (this.mode1 == 0)
				{
					for (int i = 0; i < storageComponent.size; i++)
					{
						storageComponent.SetFilter(i, 0);
					}
					storageComponent.type = EStorageType.Default;
					offset = 10;
				}
				else
				{
					storageComponent.type = EStorageType.Filtered;
					for (int j = 0; j < storageComponent.size; j++)
					{
						int num7 = 10 + j;
						if (this.parameters.Length > num7)
						{
							int num8 = this.parameters[num7];
							if (StorageComponent.itemStackCount[num8] > 0 && (storageComponent.grids[j].count == 0 || storageComponent.grids[j].itemId == 0 || storageComponent.grids[j].itemId == num8))
							{
								storageComponent.SetFilter(j, num8);
							}
						}
					}
					// The base settings start right after the filters. This matches the offset
					// computed on copy only when the target storage has the same size as the
					// source.
					offset = 10 + storageComponent.size;
				}
				storageComponent.NotifyStorageChange();
				powerSystem.consumerPool[battleBaseComponent.pcId].workEnergyPerTick = this.parameters[offset];
				battleBaseComponent.autoPickEnabled = this.parameters[offset + 1] == 1;
				combatModule.autoReplenishFleet = this.parameters[offset + 2] == 1;
				combatModule.moduleEnabled = this.parameters[offset + 3] == 1;
				constructionModule.autoReconstruct = this.parameters[offset + 4] == 1;
				constructionModule.droneEnabled = this.parameters[offset + 5] == 1;
				// The stored bucket 0, 1 or 2 becomes a ratio of 0, 0.5 or 1.
				constructionModule.ChangeDronesPriority(factory, this.parameters[offset + 6] / 2f);
				ModuleFighter[] fighters = combatModule.moduleFleets[0].fighters;
				for (int k = 0; k < fighters.Length; k++)
				{
					// Only empty fighter slots take the copied item id, so loaded fighters are
					// left as they are.
					if (fighters[k].count == 0)
					{
						fighters[k].itemId = this.parameters[offset + 7 + k];
					}
				}
				return true;
			}

			int num10 = entityPool[num].tankId;
			if (num10 != 0 && this.type == BuildingType.Tank)
			{
				// A value of 0 (unset) leaves that switch as it is.
				if (this.mode0 == -1)
				{
					factoryStorage.tankPool[num10].SetOutputSwitchClose();
				}
				else if (this.mode0 == 1)
				{
					factoryStorage.tankPool[num10].SetOutputSwitchOpen();
				}
				if (this.mode1 == -1)
				{
					factoryStorage.tankPool[num10].SetInputSwitchClose();
				}
				else if (this.mode1 == 1)
				{
					factoryStorage.tankPool[num10].SetInputSwitchOpen();
				}
				return true;
			}

			int num11 = entityPool[num].assemblerId;
			if (num11 != 0 && this.type == BuildingType.Assembler)
			{
				// flag records whether anything changed. If neither the recipe nor the
				// acceleration mode was applied, control goes on to the later component checks
				// instead of returning.
				bool flag = false;
				ItemProto itemProto = LDB.items.Select(entityPool[num].protoId);
				// Before a recipe is changed or cleared, the machine's contents are returned to
				// the main player. A non-zero recipe is set only when its type fits the machine
				// and it is unlocked.
				if (factorySystem.assemblerPool[num11].recipeId != this.recipeId && itemProto != null && itemProto.prefabDesc != null)
				{
					if (this.recipeId == 0)
					{
						factorySystem.TakeBackItems_Assembler(mainPlayer, num11);
						factorySystem.assemblerPool[num11].SetRecipe(0, entitySignPool);
						flag = true;
					}
					else if (this.recipeId > 0 && this.recipeType == itemProto.prefabDesc.assemblerRecipeType && history.RecipeUnlocked(this.recipeId))
					{
						factorySystem.TakeBackItems_Assembler(mainPlayer, num11);
						factorySystem.assemblerPool[num11].SetRecipe(this.recipeId, entitySignPool);
						flag = true;
					}
				}
				// Acceleration is applied only when the snapshot's recipe type equals this
				// machine's recipe type.
				if (this.parameters != null && this.parameters.Length >= 1)
				{
					if (this.recipeType == itemProto.prefabDesc.assemblerRecipeType)
					{
						flag = true;
						factorySystem.assemblerPool[num11].forceAccMode = (this.parameters[0] > 0);
					}
				}
				if (flag)
				{
					return true;
				}
			}

			int num12 = entityPool[num].inserterId;
			if (num12 != 0 && this.type == BuildingType.Inserter)
			{
				// The filter is mirrored into the sign icon. The icon type is 1 when a filter is
				// set and 0 when it is not.
				factorySystem.inserterPool[num12].filter = this.filterId;
				entitySignPool[num].iconId0 = (uint)this.filterId;
				entitySignPool[num].iconType = (uint)((this.filterId > 0) ? 1 : 0);
				return true;
			}
			else if (entityPool[num].beltId != 0 && this.type == BuildingType.Belt)
			{
				// A missing sign entry reads as 0, and an icon of 0 goes to SetBeltSignalIcon.
				int signalId = (this.parameters == null || this.parameters.Length < 1) ? 0 : this.parameters[0];
				float signalNumber = (this.parameters == null || this.parameters.Length < 2) ? 0 : this.parameters[1];
				factory.cargoTraffic.SetBeltSignalIcon(num, signalId);
				factory.cargoTraffic.SetBeltSignalNumber(num, signalNumber);
				return true;
			}

			int num13 = entityPool[num].ejectorId;
			if (num13 != 0 && this.type == BuildingType.Ejector)
			{
				// The orbit is reset only when it differs. Boost is on only in sandbox mode with
				// mode1 equal to 1, and is cleared in every other case.
				if (factorySystem.ejectorPool[num13].orbitId != this.mode0)
				{
					factorySystem.ejectorPool[num13].SetOrbit(this.mode0);
				}
				factorySystem.ejectorPool[num13].SetBoost(GameMain.sandboxToolsEnabled && this.mode1 == 1);
				return true;
			}

			int num14 = entityPool[num].labId;
			if (num14 != 0 && this.type == BuildingType.Lab)
			{
				// num15 holds the lab's current acceleration flag, so a change to acceleration
				// alone still counts as a paste.
				int num15 = factorySystem.labPool[num14].forceAccMode ? 1 : 0;
				// Switching into research mode first returns the lab's items and then aims it at
				// the current tech. Acceleration is synced afterwards, so it applies to the lab in
				// its new function.
				if (this.mode0 == 2)
				{
					if (!factorySystem.labPool[num14].researchMode)
					{
						factorySystem.TakeBackItems_Lab(mainPlayer, num14);
						factorySystem.labPool[num14].SetFunction(true, 0, history.currentTech, entitySignPool);
						factorySystem.SyncLabFunctions(mainPlayer, num14);
						factorySystem.labPool[num14].forceAccMode = (this.mode1 == 1);
						factorySystem.SyncLabForceAccMode(mainPlayer, num14);
						return true;
					}
					if (num15 != this.mode1)
					{
						factorySystem.labPool[num14].forceAccMode = (this.mode1 == 1);
						factorySystem.SyncLabForceAccMode(mainPlayer, num14);
						return true;
					}
				}
				else if (this.mode0 == 1 && this.recipeId > 0 && this.recipeType == ERecipeType.Research)
				{
					// A recipe is applied only if it is unlocked, and it is reapplied only when
					// the lab is in research mode or running a different recipe.
					if (history.RecipeUnlocked(this.recipeId))
					{
						if (factorySystem.labPool[num14].researchMode || factorySystem.labPool[num14].recipeId != this.recipeId)
						{
							factorySystem.TakeBackItems_Lab(mainPlayer, num14);
							factorySystem.labPool[num14].SetFunction(false, this.recipeId, 0, entitySignPool);
							factorySystem.SyncLabFunctions(mainPlayer, num14);
							factorySystem.labPool[num14].forceAccMode = (this.mode1 == 1);
							factorySystem.SyncLabForceAccMode(mainPlayer, num14);
							return true;
						}
						if (num15 != this.mode1)
						{
							factorySystem.labPool[num14].forceAccMode = (this.mode1 == 1);
							factorySystem.SyncLabForceAccMode(mainPlayer, num14);
							return true;
						}
					}
				}
				else if (factorySystem.labPool[num14].researchMode || factorySystem.labPool[num14].recipeId != 0)
				{
					// A mode-0 snapshot clears any research or recipe. The branch below handles a
					// lab that is already idle, where only acceleration can differ.
					factorySystem.TakeBackItems_Lab(mainPlayer, num14);
					factorySystem.labPool[num14].SetFunction(false, 0, 0, entitySignPool);
					factorySystem.SyncLabFunctions(mainPlayer, num14);
					factorySystem.labPool[num14].forceAccMode = (this.mode1 == 1);
					factorySystem.SyncLabForceAccMode(mainPlayer, num14);
					return true;
				}
				else if (num15 != this.mode1)
				{
					factorySystem.labPool[num14].forceAccMode = (this.mode1 == 1);
					factorySystem.SyncLabForceAccMode(mainPlayer, num14);
					return true;
				}
			}

			int num16 = entityPool[num].stationId;
			if (num16 != 0 && this.type == BuildingType.Station && entityPool[num].protoId == this.itemId)
			{
				StationComponent stationComponent = factory.transport.stationPool[num16];
				if (stationComponent != null)
				{
					// Index 320 is the start of the settings block, and its energy entry doubles
					// as a marker that settings were copied. Storage and slot entries are not
					// pasted onto a live station.
					int num17 = 192 + kAddonParamsLength;
					if (this.parameters != null && this.parameters.Length >= kStationParamsLength && this.parameters[num17] > 0)
					{
						// A non-collector station takes the full settings block. A vein collector
						// takes only energy, piler count and miner speed.
						if (!stationComponent.isVeinCollector)
						{
							powerSystem.consumerPool[stationComponent.pcId].workEnergyPerTick = this.parameters[num17];
							stationComponent.tripRangeDrones = (double)this.parameters[num17 + 1] / 1E+08;
							// Zero or negative values leave these fields unchanged, and for the
							// tri-state flags 0 means "leave as is". Auto-replenish can only be
							// turned on here, never off.
							if (this.parameters[num17 + 2] > 0)
								stationComponent.tripRangeShips = (double)this.parameters[num17 + 2] * 100.0;
							if (this.parameters[num17 + 3] == 1)
								stationComponent.includeOrbitCollector = true;
							else if (this.parameters[num17 + 3] == -1)
								stationComponent.includeOrbitCollector = false;
							if (this.parameters[num17 + 4] > 0)
								stationComponent.warpEnableDist = this.parameters[num17 + 4];
							if (this.parameters[num17 + 5] == 1)
								stationComponent.warperNecessary = true;
							else if (this.parameters[num17 + 5] == -1)
								stationComponent.warperNecessary = false;
							if (this.parameters[num17 + 6] > 0)
								stationComponent.deliveryDrones = this.parameters[num17 + 6];
							if (this.parameters[num17 + 7] > 0)
								stationComponent.deliveryShips = this.parameters[num17 + 7];
							if (this.parameters[num17 + 8] >= 0)
								stationComponent.pilerCount = this.parameters[num17 + 8];
							if (this.parameters[num17 + 10] > 0)
								stationComponent.droneAutoReplenish = true;
							if (this.parameters[num17 + 11] > 0)
								stationComponent.shipAutoReplenish = true;
						}
						else if (stationComponent.isVeinCollector)
						{
							powerSystem.consumerPool[stationComponent.pcId].workEnergyPerTick = this.parameters[num17];
							if (this.parameters[num17 + 8] >= 0)
								stationComponent.pilerCount = this.parameters[num17 + 8];
							if (this.parameters[num17 + 9] > 0)
								factory.factorySystem.minerPool[stationComponent.minerId].speed = this.parameters[num17 + 9];
						}
						// A piler count above the unlocked station piler level is reset to 0.
						if (stationComponent.pilerCount != 0 && history.stationPilerLevel < stationComponent.pilerCount)
						{
							stationComponent.pilerCount = 0;
						}
						return true;
					}
				}
			}

			int num18 = entityPool[num].dispenserId;
			// The dispenser paste needs a full 128-entry array, because energy and auto-replenish
			// are read from indices 2 and 3.
			if (num18 != 0 && this.type == BuildingType.Dispenser && this.parameters != null && this.parameters.Length >= kAddonParamsLength)
			{
				var dispenserPool = factory.transport.dispenserPool;
				dispenserPool[num18].playerMode = (EPlayerDeliveryMode)this.mode0;
				dispenserPool[num18].storageMode = (EStorageDeliveryMode)this.mode1;
				dispenserPool[num18].filter = this.filterId;
				DispenserComponent dispenserComponent = dispenserPool[num18];
				powerSystem.consumerPool[dispenserComponent.pcId].workEnergyPerTick = (int)this.parameters[2];
				dispenserComponent.courierAutoReplenish = (this.parameters[3] > 0);
				// Traffic is refreshed after the modes and filter change, so the new routing takes
				// effect.
				factory.transport.RefreshDispenserTraffic(dispenserComponent.id);
				return true;
			}

			int num19 = entityPool[num].turretId;
			if (num19 != 0 && this.type == BuildingType.Turret)
			{
				TurretComponent[] buffer = defenseSystem.turrets.buffer;
				buffer[num19].SetGroup(this.mode0);
				// The group is always applied. Layer settings are copied only when both turret
				// items share the same capabilities, so a setting the target cannot use is never
				// written.
				ItemProto sourceProto = LDB.items.Select(this.itemId);
				ItemProto targetProto = LDB.items.Select(entityPool[buffer[num19].entityId].protoId);
				if (sourceProto != null && targetProto != null)
				{
					if (sourceProto.prefabDesc.turretVSCaps == targetProto.prefabDesc.turretVSCaps)
					{
						buffer[num19].vsSettings = (VSLayerMask)((byte)this.mode1);
					}
				}
				return true;
			}

			int num20 = entityPool[num].powerGenId;
			if (num20 != 0)
			{
				// The gamma product is changed only to the product this receiver can make, and
				// only if that product is unlocked. Either change first returns the items held by
				// the entity.
				if (powerSystem.genPool[num20].gamma && this.type == BuildingType.Gamma)
				{
					ItemProto itemProto = LDB.items.Select(entityPool[num].protoId);
					if (itemProto != null)
					{
						if (this.mode0 > 0 && this.mode0 != powerSystem.genPool[num20].productId && this.mode0 == itemProto.prefabDesc.powerProductId && history.ItemUnlocked(this.mode0))
						{
							factory.TakeBackItemsInEntity(mainPlayer, num, null);
							powerSystem.genPool[num20].productId = itemProto.prefabDesc.powerProductId;
							return true;
						}
						// A mode of 0 clears the product. A receiver that already has no product
						// returns nothing here and falls through.
						if (this.mode0 == 0 && this.mode0 != powerSystem.genPool[num20].productId)
						{
							factory.TakeBackItemsInEntity(mainPlayer, num, null);
							powerSystem.genPool[num20].productId = 0;
							return true;
						}
					}
				}
				// Boost on an ArtifacialStar generator is set only in sandbox mode.
				if (powerSystem.genPool[num20].fuelMask == 4 && this.type == BuildingType.ArtifacialStar)
				{
					powerSystem.genPool[num20].SetBoost(GameMain.sandboxToolsEnabled && this.mode0 == 1);
					return true;
				}
			}

			int num21 = entityPool[num].powerExcId;
			if (num21 != 0 && this.type == BuildingType.Exchanger)
			{
				// The value is clamped, so any value the snapshot holds becomes -1, 0 or 1.
				powerSystem.excPool[num21].targetState = Mathf.Clamp(this.mode0, -1, 1);
				return true;
			}

			int num22 = entityPool[num].siloId;
			if (num22 != 0 && this.type == BuildingType.Silo)
			{
				factorySystem.siloPool[num22].SetBoost(GameMain.sandboxToolsEnabled && this.mode0 == 1);
				return true;
			}
		}
		else if (num2 > 0 && prebuildPool[num2].id == num2) // prebuild
		{
			// This writes recipeType on the snapshot itself, so the assembler and lab checks below
			// compare against the recipe's real type.
			RecipeProto recipeProto = LDB.recipes.Select(this.recipeId);
			if (recipeProto != null)
			{
				recipeType = recipeProto.Type;
			}

			ItemProto itemProto = LDB.items.Select(prebuildPool[num2].protoId);
			ModelProto modelProto = LDB.models.Select(prebuildPool[num2].modelIndex);
			if (itemProto != null && modelProto != null)
			{
				var prefabDesc = modelProto.prefabDesc;
				bool flag = false;
				// A miner snapshot that matches sets nothing, and the method then returns false.
				if (prefabDesc.minerType != EMinerType.None && this.type == BuildingType.Miner)
				{
					flag = false;
				}
				else if (prefabDesc.isSplitter && this.type == BuildingType.Splitter)
				{
					flag = true;
				}
				else if (prefabDesc.isMonitor && this.type == BuildingType.Monitor)
				{
					flag = true;
				}
				else if (prefabDesc.isStorage && this.type == BuildingType.Storage && prebuildPool[num2].protoId == this.itemId)
				{
					flag = true;
				}
				else if (prefabDesc.isBattleBase && this.type == BuildingType.BattleBase)
				{
					flag = true;
				}
				else if (prefabDesc.isTank && this.type == BuildingType.Tank)
				{
					flag = true;
				}
				else if (prefabDesc.isAssembler && this.type == BuildingType.Assembler && prefabDesc.assemblerRecipeType == this.recipeType)
				{
					flag = true;
				}
				else if (prefabDesc.isInserter && this.type == BuildingType.Inserter)
				{
					flag = true;
				}
				else if (prefabDesc.isBelt && this.type == BuildingType.Belt)
				{
					flag = true;
				}
				else if (prefabDesc.isEjector && this.type == BuildingType.Ejector)
				{
					flag = true;
				}
				else if (prefabDesc.isLab && this.type == BuildingType.Lab && this.recipeType == ERecipeType.Research)
				{
					flag = true;
				}
				else if (prefabDesc.isLab && this.type == BuildingType.Lab && this.recipeType == ERecipeType.None)
				{
					flag = true;
				}
				else if (prefabDesc.isStation && this.type == BuildingType.Station && prebuildPool[num2].protoId == this.itemId)
				{
					// A collecting station prebuild matches no branch, so nothing is written.
					if (!prefabDesc.isCollectStation)
					{
						this.ToParamsArray(ref prebuildPool[num2].parameters, ref prebuildPool[num2].paramCount);
						// The full array is written first. Clearing entries 0–255 then wipes the
						// whole storage block and the first 64 entries of the slot block, while
						// the settings block is kept.
						Array.Clear(prebuildPool[num2].parameters, 0, 256);
						return true;
					}
				}
				else if (prefabDesc.isDispenser && this.type == BuildingType.Dispenser)
				{
					flag = true;
				}
				else if (prefabDesc.isTurret && this.type == BuildingType.Turret)
				{
					flag = true;
				}
				else if (prefabDesc.gammaRayReceiver && this.type == BuildingType.Gamma)
				{
					flag = true;
				}
				else if (prefabDesc.fuelMask == 4 && this.type == BuildingType.ArtifacialStar)
				{
					flag = true;
				}
				else if (prefabDesc.isPowerExchanger && this.type == BuildingType.Exchanger)
				{
					flag = true;
				}
				else if (prefabDesc.isSilo && this.type == BuildingType.Silo)
				{
					flag = true;
				}

				// The prebuild's recipe, filter and array are overwritten together, so they stay
				// consistent when the prebuild is finished.
				if (flag)
				{
					prebuildPool[num2].recipeId = this.recipeId;
					prebuildPool[num2].filterId = this.filterId;
					this.ToParamsArray(ref prebuildPool[num2].parameters, ref prebuildPool[num2].paramCount);
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Predicts whether PasteToFactoryObject will change something, without touching entity state.
	/// For prebuilds it does update this snapshot's recipeType, just as paste does.
	/// </summary>
	public bool CanPasteToFactoryObject(int objectId, PlanetFactory factory)
	{
		// An empty snapshot can never be pasted.
		if (this.type == BuildingType.None)
		{
			return false;
		}
		int num = objectId;
		int num2 = -objectId;
		GameHistoryData history = factory.gameData.history;
		EntityData[] entityPool = factory.entityPool;
		PrebuildData[] prebuildPool = factory.prebuildPool;
		FactorySystem factorySystem = factory.factorySystem;
		FactoryStorage factoryStorage = factory.factoryStorage;
		PowerSystem powerSystem = factory.powerSystem;

		if (num > 0 && entityPool[num].id == num) // entity
		{
			if (entityPool[num].splitterId != 0 && this.type == BuildingType.Splitter)
			{
				return true;
			}
			if (entityPool[num].monitorId != 0 && this.type == BuildingType.Monitor)
			{
				return true;
			}
			if (entityPool[num].storageId != 0 && this.type == BuildingType.Storage && entityPool[num].protoId == this.itemId)
			{
				return true;
			}
			if (entityPool[num].battleBaseId != 0 && this.type == BuildingType.BattleBase)
			{
				return true;
			}
			if (entityPool[num].tankId != 0 && this.type == BuildingType.Tank)
			{
				return true;
			}
			int num3 = entityPool[num].assemblerId;
			// An assembler counts as pasteable only when the recipe would actually change, under
			// the same unlock and recipe-type rules that paste applies.
			if (num3 != 0 && this.type == BuildingType.Assembler && factorySystem.assemblerPool[num3].recipeId != this.recipeId)
			{
				ItemProto itemProto = LDB.items.Select(entityPool[num].protoId);
				if (itemProto != null && itemProto.prefabDesc != null)
				{
					if (this.recipeId == 0)
					{
						return true;
					}
					if (this.recipeId > 0 && this.recipeType == itemProto.prefabDesc.assemblerRecipeType && history.RecipeUnlocked(this.recipeId))
					{
						return true;
					}
				}
			}
			if (entityPool[num].inserterId != 0 && this.type == BuildingType.Inserter)
			{
				return true;
			}
			if (entityPool[num].beltId != 0 && this.type == BuildingType.Belt)
			{
				return true;
			}
			if (entityPool[num].ejectorId != 0 && this.type == BuildingType.Ejector)
			{
				return true;
			}

			int num4 = entityPool[num].labId;
			if (num4 != 0 && this.type == BuildingType.Lab)
			{
				// These lab conditions match paste, except that a change to acceleration alone is
				// not counted here.
				if (this.mode0 == 2)
				{
					if (!factorySystem.labPool[num4].researchMode)
					{
						return true;
					}
				}
				else if (this.mode0 == 1 && this.recipeId > 0 && this.recipeType == ERecipeType.Research)
				{
					if (history.RecipeUnlocked(this.recipeId) && (factorySystem.labPool[num4].researchMode || factorySystem.labPool[num4].recipeId != this.recipeId))
					{
						return true;
					}
				}
				else if (factorySystem.labPool[num4].researchMode || factorySystem.labPool[num4].recipeId != 0)
				{
					return true;
				}
			}

			int num5 = entityPool[num].stationId;
			if (num5 != 0 && this.type == BuildingType.Station && entityPool[num].protoId == this.itemId)
			{
				StationComponent stationComponent = factory.transport.stationPool[num5];
				if (stationComponent != null)
				{
					// The same check as paste: a full array with a positive energy entry at the
					// start of the settings block.
					int num17 = 192 + kAddonParamsLength;
					if (this.parameters != null && this.parameters.Length >= kStationParamsLength && this.parameters[num17] > 0)
					{
						return true;
					}
				}
			}

			if (entityPool[num].dispenserId != 0 && this.type == BuildingType.Dispenser)
			{
				return true;
			}
			if (entityPool[num].turretId != 0 && this.type == BuildingType.Turret)
			{
				return true;
			}
			int num6 = entityPool[num].powerGenId;
			if (num6 != 0 && this.type == BuildingType.Gamma && powerSystem.genPool[num6].gamma)
			{
				ItemProto itemProto = LDB.items.Select(entityPool[num].protoId);
				if (itemProto != null)
				{
					if (this.mode0 > 0 && this.mode0 != powerSystem.genPool[num6].productId && this.mode0 == itemProto.prefabDesc.powerProductId && history.ItemUnlocked(this.mode0))
					{
						return true;
					}
					if (this.mode0 == 0 && this.mode0 != powerSystem.genPool[num6].productId)
					{
						return true;
					}
				}
			}
			// Any generator accepts an ArtifacialStar snapshot here, whatever its fuel mask.
			if (num6 != 0 && this.type == BuildingType.ArtifacialStar)
			{
				return true;
			}
			if (entityPool[num].powerExcId != 0 && this.type == BuildingType.Exchanger)
			{
				return true;
			}
			if (entityPool[num].siloId != 0 && this.type == BuildingType.Silo)
			{
				return true;
			}
		}
		else if (num2 > 0 && prebuildPool[num2].id == num2) // prebuild
		{
			// The recipe type is refreshed from the recipe, so the assembler and lab checks below
			// test the recipe's real type.
			RecipeProto recipeProto = LDB.recipes.Select(this.recipeId);
			if (recipeProto != null)
			{
				recipeType = recipeProto.Type;
			}

			ItemProto itemProto = LDB.items.Select(prebuildPool[num2].protoId);
			ModelProto modelProto = LDB.models.Select(prebuildPool[num2].modelIndex);
			if (itemProto != null && modelProto != null)
			{
				var prefabDesc = modelProto.prefabDesc;
				if (prefabDesc.minerType != EMinerType.None && this.type == BuildingType.Miner)
				{
					return true;
				}
				if (prefabDesc.isSplitter && this.type == BuildingType.Splitter)
				{
					return true;
				}
				if (prefabDesc.isMonitor && this.type == BuildingType.Monitor)
				{
					return true;
				}
				if (prefabDesc.isStorage && this.type == BuildingType.Storage && prebuildPool[num2].protoId == this.itemId)
				{
					return true;
				}
				if (prefabDesc.isBattleBase && this.type == BuildingType.BattleBase)
				{
					return true;
				}
				if (prefabDesc.isTank && this.type == BuildingType.Tank)
				{
					return true;
				}
				if (prefabDesc.isAssembler && this.type == BuildingType.Assembler && prefabDesc.assemblerRecipeType == this.recipeType)
				{
					return true;
				}
				if (prefabDesc.isInserter && this.type == BuildingType.Inserter)
				{
					return true;
				}
				if (prefabDesc.isBelt && this.type == BuildingType.Belt)
				{
					return true;
				}
				if (prefabDesc.isEjector && this.type == BuildingType.Ejector)
				{
					return true;
				}
				if (prefabDesc.isLab && this.type == BuildingType.Lab && this.recipeType == ERecipeType.Research)
				{
					return true;
				}
				if (prefabDesc.isLab && this.type == BuildingType.Lab && this.recipeType == ERecipeType.None)
				{
					return true;
				}
				if (prefabDesc.isStation && this.type == BuildingType.Station && prebuildPool[num2].protoId == this.itemId)
				{
					// A station prebuild needs a full-length array, because paste clears a fixed
					// range of its entries.
					return this.parameters != null && this.parameters.Length >= kStationParamsLength;
				}
				if (prefabDesc.isDispenser && this.type == BuildingType.Dispenser)
				{
					return true;
				}
				if (prefabDesc.isTurret && this.type == BuildingType.Turret)
				{
					return true;
				}
				if (prefabDesc.gammaRayReceiver && this.type == BuildingType.Gamma)
				{
					return true;
				}
				if (prefabDesc.fuelMask == 4 && this.type == BuildingType.ArtifacialStar)
				{
					return true;
				}
				if (prefabDesc.isPowerExchanger && this.type == BuildingType.Exchanger)
				{
					return true;
				}
				if (prefabDesc.isSilo && this.type == BuildingType.Silo)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Fills the snapshot from a build preview, using the same prefab-flag rules as the prebuild
	/// path of CopyFromFactoryObject. The preview's own array is then decoded with FromParamsArray.
	/// The yaw is always 0, and no inserters are recorded.
	/// </summary>
	public void CopyFromBuildPreview(BuildPreview bp)
	{
		this.SetEmpty();
		this.type = BuildingType.None;
		this.itemId = bp.item.ID;
		this.modelIndex = bp.desc.modelIndex;
		this.yaw = 0f;
		this.recipeId = bp.recipeId;
		this.filterId = bp.filterId;

		// The recipe type comes from the recipe proto. A missing recipe leaves it as None, as set
		// by SetEmpty.
		RecipeProto recipeProto = LDB.recipes.Select(this.recipeId);
		if (recipeProto != null)
		{
			recipeType = recipeProto.Type;
		}

		var prefabDesc = bp.desc;

		this.type = BuildingType.Other;

		if (prefabDesc.minerType != EMinerType.None && !prefabDesc.isVeinCollector)
		{
			this.type = BuildingType.Miner;
		}
		else if (prefabDesc.isSplitter)
		{
			this.type = BuildingType.Splitter;
		}
		else if (prefabDesc.isMonitor)
		{
			this.type = BuildingType.Monitor;
		}
		else if (prefabDesc.isStorage && !prefabDesc.isBattleBase)
		{
			this.type = BuildingType.Storage;
		}
		else if (prefabDesc.isBattleBase)
		{
			type = BuildingType.BattleBase;
		}
		else if (prefabDesc.isTank)
		{
			this.type = BuildingType.Tank;
		}
		else if (prefabDesc.isAssembler)
		{
			this.type = BuildingType.Assembler;
			// A recipe that does not fit this assembler's recipe type is dropped.
			if (this.recipeType != ERecipeType.None && this.recipeType != prefabDesc.assemblerRecipeType)
			{
				this.recipeType = ERecipeType.None;
				this.recipeId = 0;
			}
		}
		else if (prefabDesc.isInserter)
		{
			this.type = BuildingType.Inserter;
			this.yaw = 0f;
		}
		else if (prefabDesc.isBelt)
		{
			this.type = BuildingType.Belt;
			this.yaw = 0f;
		}
		else if (prefabDesc.isEjector)
		{
			this.type = BuildingType.Ejector;
		}
		else if (prefabDesc.isLab)
		{
			this.type = BuildingType.Lab;
			if (this.recipeId > 0)
			{
				this.recipeType = ERecipeType.Research;
			}
		}
		else if (prefabDesc.isStation)
		{
			this.type = BuildingType.Station;
		}
		else if (prefabDesc.isDispenser)
		{
			this.type = BuildingType.Dispenser;
		}
		else if (prefabDesc.isBattleBase)
		{
			this.type = BuildingType.BattleBase;
		}
		else if (prefabDesc.isTurret)
		{
			this.type = BuildingType.Turret;
		}
		else if (prefabDesc.gammaRayReceiver)
		{
			this.type = BuildingType.Gamma;
		}
		else if (prefabDesc.fuelMask == 4)
		{
			this.type = BuildingType.ArtifacialStar;
		}
		else if (prefabDesc.isPowerExchanger)
		{
			this.type = BuildingType.Exchanger;
		}
		else if (prefabDesc.isSilo)
		{
			this.type = BuildingType.Silo;
		}

		// This must run after type is set, because the decoding depends on type.
		this.FromParamsArray(bp.parameters);
	}

	/// <summary>
	/// Records the inserter attached to each of the building's 16 connection slots. Each slot gets
	/// an item id, a signed length from 1 to 4 (negative when the building is the inserter's output
	/// side) and a filter. Slots with nothing attached stay 0.
	/// </summary>
	private void CopyInserters(int objectId, PlanetFactory factory)
	{
		int inserterPins = 16;

		this.inserterItemIds = new int[inserterPins];
		this.inserterLengths = new int[inserterPins];
		this.inserterFilters = new int[inserterPins];

		var entityPool = factory.entityPool;
		var prebuildPool = factory.prebuildPool;
		InserterComponent[] insterterPool = factory.factorySystem.inserterPool;
		for (int i = 0; i < inserterPins; i++)
		{
			bool isOutput;
			int otherEntityId;
			int otherPlayerId;
			// ReadObjectConn reports the object on the other end of slot i. A positive id is an
			// entity and a negative id is a prebuild.
			factory.ReadObjectConn(objectId, i, out isOutput, out otherEntityId, out otherPlayerId);
			if (otherEntityId > 0 && entityPool[otherEntityId].inserterId > 0)
			{
				int sp = 200000;
				ItemProto inserterProto = LDB.items.Select(entityPool[otherEntityId].protoId);
				if (inserterProto != null)
				{
					sp = inserterProto.prefabDesc.inserterSTT;
				}
				// The length is the stt divided by the base STT, rounded by adding a quarter, then
				// clamped to the range 1 to 4. For example, a ratio of 5.1 gives 5, which is
				// clamped to 4.
				int length = (insterterPool[entityPool[otherEntityId].inserterId].stt + sp / 4) / sp;
				if (length < 1) 
				{
					length = 1;
				}
				if (length > 4) 
				{
					length = 4;
				}

                inserterItemIds[i] = inserterProto.ID;
                // The sign stores direction: a negative length means the building outputs into the
                // inserter.
                inserterLengths[i] = isOutput ? -length : length;
				inserterFilters[i] = insterterPool[entityPool[otherEntityId].inserterId].filter;
			}
			else if (otherEntityId < 0)
			{
				// A prebuilt inserter takes its length from parameters[0], defaulting to 2 when it
				// has none, with the same clamp to 1 to 4.
				ItemProto inserterProto = LDB.items.Select(prebuildPool[-otherEntityId].protoId);
				if (inserterProto != null && inserterProto.prefabDesc.isInserter)
				{
					int length = (prebuildPool[-otherEntityId].parameters != null && prebuildPool[-otherEntityId].parameters.Length != 0) ? prebuildPool[-otherEntityId].parameters[0] : 2;
					if (length < 1) 
					{
						length = 1;
					}
					if (length > 4) 
					{
						length = 4;
					}
                    inserterItemIds[i] = inserterProto.ID;
                    inserterLengths[i] = isOutput ? -length : length;
					inserterFilters[i] = prebuildPool[-otherEntityId].filterId;
				}
			}
		}
	}

	/// <summary>
	/// Fills bplist with one preview for the building, followed by one for each recorded inserter.
	/// The building sits at the local origin with identity rotation. Nothing is added for an empty
	/// snapshot, a missing item or model, or an item that is not an entity.
	/// </summary>
	public void GenerateBuildPreviews(List<BuildPreview> bplist)
	{
		// The list is cleared first, so every early return leaves it empty.
		bplist.Clear();
		if (this.type == BuildingType.None)
		{
			return;
		}

		ItemProto itemProto = LDB.items.Select(this.itemId);
		ModelProto modelProto = LDB.models.Select(this.modelIndex);
		if (itemProto == null || modelProto == null)
		{
			return;
		}

		var prefabDesc = modelProto.prefabDesc;

		if (!itemProto.IsEntity)
		{
			return;
		}

		BuildPreview buildPreview = new BuildPreview();
		buildPreview.item = itemProto;
		buildPreview.desc = prefabDesc;
		buildPreview.lpos = Vector3.zero;
		buildPreview.lrot = Quaternion.identity;
		buildPreview.lpos2 = Vector3.zero;
		buildPreview.lrot2 = buildPreview.lrot;
		buildPreview.needModel = (prefabDesc.lodCount > 0 && prefabDesc.lodMeshes[0] != null);
		buildPreview.recipeId = this.recipeId;
		buildPreview.filterId = this.filterId;
		// The preview receives the snapshot through ToParamsArray, the same layout that prebuilds
		// store.
		this.ToParamsArray(ref buildPreview.parameters, ref buildPreview.paramCount);
		bplist.Add(buildPreview);

		if (this.inserterItemIds != null)
		{
			int inserterPins = this.inserterItemIds.Length;
			for (int i = 0; i < inserterPins; i++)
			{
				ItemProto inserterItemProto = LDB.items.Select(this.inserterItemIds[i]);
				if (inserterItemProto != null && this.inserterLengths[i] != 0)
				{
					// A negative stored length marks the building as the inserter's output. The
					// opposite is true of isInput's name: isInput is true when the building feeds
					// the inserter.
					bool isInput = this.inserterLengths[i] < 0;
					int len = this.inserterLengths[i];
					if (len < 0) 
					{
						len = -len;
					}
					// The inserter's far end is placed len units along the slot's forward
					// direction, so a length of 3 puts it 3 units from the slot.
					float bendR = 1f * (float)len;
					Pose slotPose = prefabDesc.slotPoses[i];
					Vector3 forward = isInput ? slotPose.right : -slotPose.right;
					BuildPreview buildPreview2 = new BuildPreview();
					buildPreview2.item = inserterItemProto;
					buildPreview2.desc = inserterItemProto.prefabDesc;
					buildPreview2.lpos = slotPose.position;
					// When isInput is false, the inserter's start is turned 180 degrees about the
					// vertical axis.
					buildPreview2.lrot = slotPose.rotation * Quaternion.Euler(0f, isInput ? 0f : 180f, 0f);
					buildPreview2.lpos2 = slotPose.position + slotPose.forward * bendR;
					// The far end is projected onto a sphere of radius 200.2 centred 200.2 below
					// the local origin. The point is shifted up, normalised, scaled to that radius
					// and shifted back.
					VectorLF3 vector3Double = ((VectorLF3)buildPreview2.lpos2 + new VectorLF3(0.0, 200.2, 0.0)).normalized * 200.2;
					buildPreview2.lpos2 = (Vector3)(vector3Double - new VectorLF3(0.0, 200.2, 0.0));
					buildPreview2.lrot2 = Quaternion.LookRotation((Vector3)VectorLF3.Cross((VectorLF3)forward, vector3Double.normalized), (Vector3)vector3Double.normalized);
					// When isInput is false the two ends are swapped, so the building side becomes
					// the inserter's second endpoint.
					if (!isInput)
					{
						Vector3 lpos = buildPreview2.lpos;
						buildPreview2.lpos = buildPreview2.lpos2;
						buildPreview2.lpos2 = lpos;
						Quaternion lrot = buildPreview2.lrot;
						buildPreview2.lrot = buildPreview2.lrot2;
						buildPreview2.lrot2 = lrot;
					}
					buildPreview2.genNearColliderArea2 = 0f;
					// When isInput is true, the building preview is wired as the inserter's input
					// from slot i. Otherwise it is wired as the inserter's output to slot i.
					if (isInput)
					{
						buildPreview2.input = buildPreview;
						buildPreview2.inputFromSlot = i;
						buildPreview2.inputToSlot = 1;
					}
					else
					{
						buildPreview2.output = buildPreview;
						buildPreview2.outputToSlot = i;
						buildPreview2.outputFromSlot = 0;
					}
					buildPreview2.needModel = (prefabDesc.lodCount > 0 && prefabDesc.lodMeshes[0] != null);
					buildPreview2.recipeId = 0;
					buildPreview2.filterId = this.inserterFilters[i];
					buildPreview2.paramCount = 1;
					buildPreview2.parameters = new int[1];
					// The inserter preview carries its length in a one-entry array, which is the
					// inserter layout that FromParamsArray reads.
					buildPreview2.parameters[0] = len;
					// NeedConn marks these previews as needing a connection.
					buildPreview2.condition = EBuildCondition.NeedConn;
					bplist.Add(buildPreview2);
				}
			}
		}
	}

	/// <summary>
	/// Returns the translated tip shown after a copy, built from type and the relevant recipe, item
	/// or mode. It returns null for a Miner, for a belt without a sign, for ArtifacialStar and Silo
	/// outside sandbox mode, and for every type without a branch.
	/// </summary>
	public string CopiedTipText()
	{
		if (this.type == BuildingType.Miner)
		{
			return null;
		}
		if (this.type == BuildingType.Splitter)
		{
			return "设置已复制".Translate();
		}
		if (this.type == BuildingType.Monitor)
		{
			return "设置已复制".Translate();
		}
		if (this.type == BuildingType.Storage)
		{
			return "设置已复制".Translate();
		}
		if (this.type == BuildingType.BattleBase)
		{
			return "设置已复制".Translate();
		}
		if (this.type == BuildingType.Tank)
		{
			return "设置已复制".Translate();
		}
		// Assemblers and labs show the recipe name, and inserters show the filter item name. When
		// nothing is set, a translated empty marker is appended.
		if (this.type == BuildingType.Assembler)
		{
			if (this.recipeId > 0)
			{
				return "配方已复制".Translate() + LDB.RecipeName(this.recipeId);
			}
			return "配方已复制".Translate() + "无".Translate();
		}
		else if (this.type == BuildingType.Inserter)
		{
			if (this.filterId > 0)
			{
				return "过滤器已复制".Translate() + LDB.ItemName(this.filterId);
			}
			return "过滤器已复制".Translate() + "无".Translate();
		}
		else if (this.type == BuildingType.Belt)
		{
			int signalId = (this.parameters == null || this.parameters.Length < 1) ? 0 : this.parameters[0];
			if (signalId > 0)
			{
				return "设置已复制".Translate();
			}
		}
		else if (this.type == BuildingType.Ejector)
		{
			// The ejector tip adds the orbit id number after the text.
			return "设置已复制".Translate() + this.mode0;
		}
		else if (this.type == BuildingType.Lab)
		{
			if (this.mode0 == 2)
			{
				return "模式已复制".Translate();
			}
			if (this.mode0 == 1 && this.recipeId > 0)
			{
				return "配方已复制".Translate() + LDB.RecipeName(this.recipeId);
			}
			return "设置已复制".Translate() + "无".Translate();
		}
		else
		{
			if (this.type == BuildingType.Station)
			{
				return "设置已复制".Translate();
			}
			if (this.type == BuildingType.Dispenser)
			{
				return "设置已复制".Translate();
			}
			if (this.type == BuildingType.Turret)
			{
				return "设置已复制".Translate();
			}
			if (this.type == BuildingType.Gamma)
			{
				return "模式已复制".Translate();
			}
			if (this.type == BuildingType.ArtifacialStar && GameMain.sandboxToolsEnabled)
			{
				return "模式已复制".Translate();
			}
            if (this.type == BuildingType.Exchanger)
			{
				return "模式已复制".Translate();
			}
			if (this.type == BuildingType.Silo && GameMain.sandboxToolsEnabled)
			{
				return "模式已复制".Translate();
			}
		}
		return null;
	}

	/// <summary>
	/// Applies a flat array in the ToParamsArray layout directly to an entity, along with a recipe
	/// and filter. Unlike paste, it has no snapshot type and no early returns, so it runs every
	/// branch for each component the entity has. It does nothing for a non-entity id or an item
	/// with no prefab.
	/// </summary>
	public static void ApplyPrebuildParametersToEntity(int entityId, int recipeId, int filterId, int[] parameters, PlanetFactory factory)
	{
		GameHistoryData history = factory.gameData.history;
		EntityData[] entityPool = factory.entityPool;
		PrebuildData[] prebuildPool = factory.prebuildPool;
		FactorySystem factorySystem = factory.factorySystem;
		FactoryStorage factoryStorage = factory.factoryStorage;
		DefenseSystem defenseSystem = factory.defenseSystem;
		ConstructionSystem constructionSystem = factory.constructionSystem;
		PowerSystem powerSystem = factory.powerSystem;
		SignData[] entitySignPool = factory.entitySignPool;
		SplitterComponent[] splitterPool = factory.cargoTraffic.splitterPool;
		MonitorComponent[] monitorPool = factory.cargoTraffic.monitorPool;
		SpeakerComponent[] speakerPool = factory.digitalSystem.speakerPool;
		// The recipe type is looked up from recipeId; an unknown recipe leaves it as None.
		ERecipeType recipeType = ERecipeType.None;

		RecipeProto recipeProto = LDB.recipes.Select(recipeId);
		if (recipeProto != null)
		{
			recipeType = recipeProto.Type;
		}

		if (entityId > 0 && entityPool[entityId].id == entityId) // entity
		{
			ItemProto itemProto = LDB.items.Select(entityPool[entityId].protoId);
			PrefabDesc prefabDesc = null;
			if (itemProto != null)
			{
				prefabDesc = itemProto.prefabDesc;
			}
			if (prefabDesc == null)
			{
				return;
			}

			int num3 = entityPool[entityId].splitterId;
			if (num3 != 0)
			{
				if (parameters != null && parameters.Length >= 6)
				{
					splitterPool[num3].prioritySlotPresets = (byte)parameters[4];
					splitterPool[num3].outFilterPreset = parameters[5];
				}
				// A filterId of 0 falls back to the splitter's out-filter preset.
				int filter = (filterId == 0) ? splitterPool[num3].outFilterPreset : filterId;
				if (parameters != null && parameters.Length >= 4)
				{
					if (parameters[0] == 1)
					{
						splitterPool[num3].SetPriority(0, true, filter);
					}
					if (parameters[1] == 1)
					{
						splitterPool[num3].SetPriority(1, true, filter);
					}
					if (parameters[2] == 1)
					{
						splitterPool[num3].SetPriority(2, true, filter);
					}
					if (parameters[3] == 1)
					{
						splitterPool[num3].SetPriority(3, true, filter);
					}
				}
			}

			int num4 = entityPool[entityId].monitorId;
			if (num4 != 0 && parameters != null && parameters.Length >= kAddonParamsLength)
			{
				monitorPool[num4].SetTargetCargoBytes(parameters[2]);
				monitorPool[num4].SetPeriodTickCount(parameters[3]);
				monitorPool[num4].passColorId = (byte)parameters[5];
				monitorPool[num4].failColorId = (byte)parameters[6];
				monitorPool[num4].SetMonitorMode((byte)parameters[12]);
				monitorPool[num4].SetPassOperator((byte)parameters[4]);
				monitorPool[num4].SetCargoFilter(parameters[14]);
				monitorPool[num4].SetSystemWarningMode(parameters[10]);
				monitorPool[num4].SetSystemWarningSignalId(parameters[17]);
				// In this layout the monitor's spawn operator is read from index 20, and it is
				// applied only in sandbox mode.
				monitorPool[num4].SetSpawnOperator(GameMain.sandboxToolsEnabled ? ((byte)parameters[20]) : (byte)0);
				int num5 = entityPool[entityId].speakerId;
				if (num5 != 0)
				{
					speakerPool[num5].SetTone(parameters[7]);
					speakerPool[num5].SetVolume(parameters[8]);
					speakerPool[num5].SetPitch(parameters[9]);
					speakerPool[num5].SetLength(parameters[13] * 0.0001f);
					speakerPool[num5].SetRepeat(parameters[11] == 1);
					speakerPool[num5].SetFalloffRadius(parameters[18] * 0.1f, parameters[19] * 0.1f);
				}
			}

			// Bans are applied whenever an entry exists. The filter block is handled only when
			// index 1 is present, and listeners are notified only in that case.
			int num6 = entityPool[entityId].storageId;
			if (num6 != 0)
			{
				StorageComponent storageComponent = factoryStorage.storagePool[num6];
				if (parameters != null && parameters.Length != 0)
				{
					storageComponent.SetBans(parameters[0]);
				}
				if (parameters != null && parameters.Length > 1)
				{
					// Grids are filtered under the same rule as paste: a positive stack count, and
					// a grid that is empty or already holds the filter item.
					if (parameters[1] == 0)
					{
						for (int i = 0; i < storageComponent.size; i++)
						{
							storageComponent.SetFilter(i, 0);
						}
						storageComponent.type = EStorageType.Default;
					}
					else
					{
						storageComponent.type = EStorageType.Filtered;
						for (int j = 0; j < storageComponent.size; j++)
						{
							int num7 = 10 + j;
							if (parameters.Length > num7)
							{
								int num8 = parameters[num7];
								if (StorageComponent.itemStackCount[num8] > 0 && (storageComponent.grids[j].count == 0 || storageComponent.grids[j].itemId == 0 || storageComponent.grids[j].itemId == num8))
								{
									storageComponent.SetFilter(j, num8);
								}
							}
						}
					}
					storageComponent.NotifyStorageChange();
				}
			}
			int num9 = entityPool[entityId].battleBaseId;
			if (num9 != 0)
			{
				StorageComponent storageComponent = factoryStorage.storagePool[num6];
				BattleBaseComponent battleBaseComponent = defenseSystem.battleBases.buffer[num9];
				ConstructionModuleComponent constructionModule = battleBaseComponent.constructionModule;
				CombatModuleComponent combatModule = battleBaseComponent.combatModule;
				// num7 is the start of the base settings, which is 10 plus the storage size when
				// the storage is filtered. It stays 0 when the array has only one entry.
				int num7 = 0;
				if (parameters != null && parameters.Length != 0)
				{
					storageComponent.SetBans(parameters[0]);
				}
				if (parameters != null && parameters.Length > 1)
				{
					if (parameters[1] == 0)
					{
						for (int i = 0; i < storageComponent.size; i++)
						{
							storageComponent.SetFilter(i, 0);
						}
						storageComponent.type = EStorageType.Default;
						num7 = 10;
					}
					else
					{
						storageComponent.type = EStorageType.Filtered;
						for (int j = 0; j < storageComponent.size; j++)
						{
							int num8 = 10 + j;
							if (parameters.Length > num8)
							{
								int filterItemId = parameters[num8];
								if (StorageComponent.itemStackCount[filterItemId] > 0 && (storageComponent.grids[j].count == 0 || storageComponent.grids[j].itemId == 0 || storageComponent.grids[j].itemId == filterItemId))
								{
									storageComponent.SetFilter(j, filterItemId);
								}
							}
						}
						num7 = 10 + storageComponent.size;
					}
					storageComponent.NotifyStorageChange();
				}
				if (parameters != null && parameters.Length != 0)
				{
					powerSystem.consumerPool[battleBaseComponent.pcId].workEnergyPerTick = parameters[num7];
					battleBaseComponent.autoPickEnabled = parameters[num7 + 1] == 1;
					combatModule.autoReplenishFleet = parameters[num7 + 2] == 1;
					combatModule.moduleEnabled = parameters[num7 + 3] == 1;
					constructionModule.autoReconstruct = parameters[num7 + 4] == 1;
					constructionModule.droneEnabled = parameters[num7 + 5] == 1;
					constructionModule.ChangeDronesPriority(factory, parameters[num7 + 6] / 2f);
					ModuleFighter[] fighters = combatModule.moduleFleets[0].fighters;
					for (int k = 0; k < fighters.Length; k++)
					{
						if (fighters[k].count == 0)
						{
							fighters[k].itemId = parameters[num7 + 7 + k];
						}
					}
				}
			}

			// For a tank, a value of 0 at either index leaves that switch as it is.
			int num10 = entityPool[entityId].tankId;
			if (num10 != 0 && parameters != null && parameters.Length >= 2)
			{
				if (parameters[0] == -1)
				{
					factoryStorage.tankPool[num10].SetOutputSwitchClose();
				}
				else if (parameters[0] == 1)
				{
					factoryStorage.tankPool[num10].SetOutputSwitchOpen();
				}
				if (parameters[1] == -1)
				{
					factoryStorage.tankPool[num10].SetInputSwitchClose();
				}
				else if (parameters[1] == 1)
				{
					factoryStorage.tankPool[num10].SetInputSwitchOpen();
				}
			}

			int num11 = entityPool[entityId].assemblerId;
			if (num11 != 0)
			{
				// The recipe is changed only when it differs, and only when it is either 0 or an
				// unlocked recipe of this machine's type. Unlike paste, the contents are not
				// returned here.
				if (factorySystem.assemblerPool[num11].recipeId != recipeId)
				{
					if (recipeId == 0)
					{
						factorySystem.assemblerPool[num11].SetRecipe(0, entitySignPool);
					}
					else if (recipeId > 0 && recipeType == prefabDesc.assemblerRecipeType && history.RecipeUnlocked(recipeId))
					{
						factorySystem.assemblerPool[num11].SetRecipe(recipeId, entitySignPool);
					}
				}
				if (parameters != null && parameters.Length >= 1)
				{
					factorySystem.assemblerPool[num11].forceAccMode = (parameters[0] > 0);
				}
			}

			int num12 = entityPool[entityId].inserterId;
			if (num12 != 0)
			{
				factorySystem.inserterPool[num12].filter = filterId;
				entitySignPool[entityId].iconId0 = (uint)filterId;
				entitySignPool[entityId].iconType = (uint)((filterId > 0) ? 1 : 0);
				// Only a length from 1 to 4 sets stt, to the base STT times the length, rounded
				// and floored at 10000. For example, a base of 100000 at length 2 gives 200000.
				if (parameters != null && parameters.Length >= 1)
				{
					float length = (float)parameters[0];
					if (length >= 1f && length <= 4f)
					{
						int num13 = (int)(prefabDesc.inserterSTT * length + 0.499);
						if (num13 < 10000)
						{
							num13 = 10000;
						}
						factorySystem.inserterPool[num12].stt = num13;
					}
				}
			}

			// Any non-null array rewrites the belt sign, and a missing entry becomes 0.
			if (entityPool[entityId].beltId != 0 && parameters != null)
			{
				int signalId = (parameters.Length < 1) ? 0 : parameters[0];
				float signalNumber = (parameters.Length < 2) ? 0 : parameters[1];
				factory.cargoTraffic.SetBeltSignalIcon(entityId, signalId);
				factory.cargoTraffic.SetBeltSignalNumber(entityId, signalNumber);
			}

			int num14 = entityPool[entityId].ejectorId;
			// The orbit is set whenever entry 0 exists. Boost needs sandbox mode and a positive
			// entry 1.
			if (num14 != 0)
			{
				if (parameters != null && parameters.Length >= 1)
				{
					factorySystem.ejectorPool[num14].SetOrbit(parameters[0]);
				}
				if (parameters != null && parameters.Length >= 2)
				{
					factorySystem.ejectorPool[num14].SetBoost(GameMain.sandboxToolsEnabled && parameters[1] > 0);
				}
			}

			int num15 = entityPool[entityId].labId;
			if (num15 != 0)
			{
				// Without at least two entries, the lab mode defaults to 1 when a recipe is given
				// and 0 otherwise, with acceleration off.
				int num16 = (recipeId > 0) ? 1 : 0;
				int num17 = 0;
				if (parameters != null && parameters.Length >= 2)
				{
					num16 = parameters[0];
					num17 = parameters[1];
				}
				// Mode 2 sets research mode. Mode 1 sets the recipe if it is an unlocked research
				// recipe. Any other case clears the lab.
				if (num16 == 2)
				{
					factorySystem.labPool[num15].SetFunction(true, 0, history.currentTech, entitySignPool);
					factorySystem.labPool[num15].forceAccMode = (num17 == 1);
				}
				else if (num16 == 1 && recipeId > 0 && recipeType == ERecipeType.Research && history.RecipeUnlocked(recipeId))
				{
					factorySystem.labPool[num15].SetFunction(false, recipeId, 0, entitySignPool);
					factorySystem.labPool[num15].forceAccMode = (num17 == 1);
				}
				else
				{
					factorySystem.labPool[num15].SetFunction(false, 0, 0, entitySignPool);
					factorySystem.labPool[num15].forceAccMode = (num17 == 1);
				}
			}

			int num18 = entityPool[entityId].stationId;
			if (num18 != 0)
			{
				StationComponent stationComponent = factory.transport.stationPool[num18];
				if (stationComponent != null)
				{
					// The station data is applied only from a full-length array. The piler check
					// and traffic refresh below run in either case.
					if (parameters != null && parameters.Length >= kStationParamsLength)
					{
						int num19 = 0;
						for (int j = 0; j < stationComponent.storage.Length; j++)
						{
							// A storage entry is applied only when its item is positive and both
							// logic values lie from 0 to 2. A vein collector keeps its own item
							// and takes only logic, max and keep mode.
							if (parameters[num19 + j * 6] > 0 && parameters[num19 + j * 6 + 1] >= 0 && parameters[num19 + j * 6 + 1] <= 2 && parameters[num19 + j * 6 + 2] >= 0 && parameters[num19 + j * 6 + 2] <= 2)
							{
								int itemId = parameters[num19 + j * 6];
								if (stationComponent.isVeinCollector)
								{
									itemId = stationComponent.storage[j].itemId;
								}
								ELogisticStorage localLogic = (ELogisticStorage)parameters[num19 + j * 6 + 1];
								ELogisticStorage remoteLogic = (ELogisticStorage)parameters[num19 + j * 6 + 2];
								int max = parameters[num19 + j * 6 + 3];
								int keepMode = parameters[num19 + j * 6 + 4];
								factory.transport.SetStationStorage(num18, j, itemId, max, localLogic, remoteLogic, factory.gameData.mainPlayer);
								stationComponent.storage[j].keepMode = keepMode;
							}
						}
						num19 += 192;
						for (int k = 0; k < stationComponent.slots.Length; k++)
						{
							// A slot takes a storage index from 1 up to the storage count. A
							// direction of 0 does not overwrite the current one.
							if (parameters[num19 + k * 4] >= 0 && parameters[num19 + k * 4] <= 2 && parameters[num19 + k * 4 + 1] > 0 && parameters[num19 + k * 4 + 1] <= stationComponent.storage.Length)
							{
								if (stationComponent.slots[k].dir != (IODir)parameters[num19 + k * 4] && parameters[num19 + k * 4] != 0)
								{
									stationComponent.slots[k].dir = (IODir)parameters[num19 + k * 4];
								}
								stationComponent.slots[k].storageIdx = parameters[num19 + k * 4 + 1];
							}
							else if (parameters[num19 + k * 4] >= 0 && parameters[num19 + k * 4] <= 2 && parameters[num19 + k * 4 + 1] == 6)
							{
								// A storage index of 6 is also accepted, and in that case
								// direction 0 is written as well.
								stationComponent.slots[k].dir = (IODir)parameters[num19 + k * 4];
								stationComponent.slots[k].storageIdx = parameters[num19 + k * 4 + 1];
							}
						}
						num19 += kAddonParamsLength;
						// Collectors get no settings. Vein collectors take only energy, piler
						// count and miner speed.
						if (!stationComponent.isCollector && !stationComponent.isVeinCollector && parameters[num19] > 0)
						{
							powerSystem.consumerPool[stationComponent.pcId].workEnergyPerTick = parameters[num19];
							stationComponent.tripRangeDrones = (double)parameters[num19 + 1] / 1E+08;
							if (parameters[num19 + 2] > 0)
								stationComponent.tripRangeShips = (double)parameters[num19 + 2] * 100.0;
							if (parameters[num19 + 3] == 1)
								stationComponent.includeOrbitCollector = true;
							else if (parameters[num19 + 3] == -1)
								stationComponent.includeOrbitCollector = false;
							if (parameters[num19 + 4] > 0)
								stationComponent.warpEnableDist = parameters[num19 + 4];
							if (parameters[num19 + 5] == 1)
								stationComponent.warperNecessary = true;
							else if (parameters[num19 + 5] == -1)
								stationComponent.warperNecessary = false;
							if (parameters[num19 + 6] > 0)
								stationComponent.deliveryDrones = parameters[num19 + 6];
							if (parameters[num19 + 7] > 0)
								stationComponent.deliveryShips = parameters[num19 + 7];
							if (parameters[num19 + 8] >= 0)
								stationComponent.pilerCount = parameters[num19 + 8];
							if (parameters[num19 + 10] > 0)
								stationComponent.droneAutoReplenish = true;
							if (parameters[num19 + 11] > 0)
								stationComponent.shipAutoReplenish = true;
						}
						else if (stationComponent.isVeinCollector && parameters[num19] > 0)
						{
							powerSystem.consumerPool[stationComponent.pcId].workEnergyPerTick = parameters[num19];
							if (parameters[num19 + 8] >= 0)
								stationComponent.pilerCount = parameters[num19 + 8];
							if (parameters[num19 + 9] > 0)
								factory.factorySystem.minerPool[stationComponent.minerId].speed = parameters[num19 + 9];
						}
						num19 += 64;
					}
					// A piler count above the unlocked level is reset to 0 whether or not settings
					// were applied.
					if (stationComponent.pilerCount != 0 && history.stationPilerLevel < stationComponent.pilerCount)
					{
						stationComponent.pilerCount = 0;
					}
					// Local traffic is refreshed every time. Galactic traffic is refreshed too
					// when the station is stellar.
					factory.transport.RefreshStationTraffic();
					if (stationComponent.isStellar)
					{
						factory.gameData.galacticTransport.RefreshTraffic(stationComponent.gid);
					}
				}
			}

			// For a dispenser, indices 0 to 3 are player mode, storage mode, energy and
			// auto-replenish.
			int num20 = entityPool[entityId].dispenserId;
			if (num20 != 0 && parameters != null && parameters.Length >= kAddonParamsLength)
			{
				var dispenserPool = factory.transport.dispenserPool;
				dispenserPool[num20].playerMode = (EPlayerDeliveryMode)parameters[0];
				dispenserPool[num20].storageMode = (EStorageDeliveryMode)parameters[1];
				dispenserPool[num20].filter = filterId;
				var dispenserComponent = dispenserPool[num20];
				powerSystem.consumerPool[dispenserComponent.pcId].workEnergyPerTick = (int)parameters[2];
				dispenserComponent.courierAutoReplenish = (parameters[3] > 0);
				factory.transport.RefreshDispenserTraffic(dispenserComponent.id);
			}

			int num21 = entityPool[entityId].turretId;
			if (num21 != 0 && parameters != null && parameters.Length >= kAddonParamsLength)
			{
				TurretComponent[] buffer = defenseSystem.turrets.buffer;
				// Unlike paste, the turret layer settings are applied here without comparing
				// capabilities.
				buffer[num21].SetGroup(parameters[1]);
				buffer[num21].vsSettings = (VSLayerMask)((byte)parameters[2]);
			}

			int num22 = entityPool[entityId].powerGenId;
			if (num22 != 0)
			{
				// The product is set only when the value is positive, differs from the current
				// product, matches the prefab's product and is unlocked. A value of 0 clears the
				// product.
				if (powerSystem.genPool[num22].gamma && parameters != null && parameters.Length >= 1)
				{
					if (parameters[0] > 0 && parameters[0] != powerSystem.genPool[num22].productId && parameters[0] == prefabDesc.powerProductId && history.ItemUnlocked(parameters[0]))
					{
						powerSystem.genPool[num22].productId = prefabDesc.powerProductId;
					}
					else if (parameters[0] == 0 && parameters[0] != powerSystem.genPool[num22].productId)
					{
						powerSystem.genPool[num22].productId = 0;
					}
				}
				// Boost needs a fuel mask equal to 4, sandbox mode and a value of 1.
				if (powerSystem.genPool[num22].fuelMask == 4 && parameters != null && parameters.Length >= 1)
				{
					powerSystem.genPool[num22].SetBoost(GameMain.sandboxToolsEnabled && parameters[0] == 1);
				}
			}

			int num23 = entityPool[entityId].powerExcId;
			// The value is clamped to the range -1 to 1.
			if (num23 != 0 && parameters != null && parameters.Length >= 1)
			{
				powerSystem.excPool[num23].targetState = Mathf.Clamp(parameters[0], -1, 1);
			}

			int num24 = entityPool[entityId].siloId;
			// Silo boost, like the other boosts, is applied only in sandbox mode.
			if (num24 != 0 && parameters != null && parameters.Length >= 1)
			{
				factorySystem.siloPool[num24].SetBoost(GameMain.sandboxToolsEnabled && parameters[0] == 1);
			}
		}
	}

	/// <summary>
	/// Returns the translated tip shown after a paste. It follows the same type rules as
	/// CopiedTipText, including null for a Miner, a belt without a sign, and unlisted types.
	/// </summary>
	public string PastedTipText()
	{
		if (this.type == BuildingType.Miner)
		{
			return null;
		}
		if (this.type == BuildingType.Splitter)
		{
			return "设置已粘贴".Translate();
		}
		if (this.type == BuildingType.Monitor)
		{
			return "设置已粘贴".Translate();
		}
		if (this.type == BuildingType.Storage)
		{
			return "设置已粘贴".Translate();
		}
		if (this.type == BuildingType.BattleBase)
		{
			return "设置已粘贴".Translate();
		}
		if (this.type == BuildingType.Tank)
		{
			return "设置已粘贴".Translate();
		}
		if (this.type == BuildingType.Assembler)
		{
			if (this.recipeId > 0)
			{
				return "配方已粘贴".Translate() + LDB.RecipeName(this.recipeId);
			}
			return "配方已粘贴".Translate() + "无".Translate();
		}
		else if (this.type == BuildingType.Inserter)
		{
			if (this.filterId > 0)
			{
				return "过滤器已粘贴".Translate() + LDB.ItemName(this.filterId);
			}
			return "过滤器已粘贴".Translate() + "无".Translate();
		}
		else if (this.type == BuildingType.Belt)
		{
			int signalId = (this.parameters == null || this.parameters.Length < 1) ? 0 : this.parameters[0];
			if (signalId > 0)
			{
				return "设置已粘贴".Translate();
			}
		}
		else if (this.type == BuildingType.Ejector)
		{
			return "设置已粘贴".Translate() + this.mode0;
		}
		else if (this.type == BuildingType.Lab)
		{
			if (this.mode0 == 2)
			{
				return "模式已粘贴".Translate();
			}
			if (this.mode0 == 1 && this.recipeId > 0)
			{
				return "配方已粘贴".Translate() + LDB.RecipeName(this.recipeId);
			}
			return "设置已粘贴".Translate() + "无".Translate();
		}
		else
		{
			if (this.type == BuildingType.Station)
			{
				return "设置已粘贴".Translate();
			}
			if (this.type == BuildingType.Dispenser)
			{
				return "设置已粘贴".Translate();
			}
			if (this.type == BuildingType.Turret)
			{
				return "设置已粘贴".Translate();
			}
			if (this.type == BuildingType.Gamma)
			{
				return "模式已粘贴".Translate();
			}
			if (this.type == BuildingType.ArtifacialStar && GameMain.sandboxToolsEnabled)
			{
				return "模式已粘贴".Translate();
			}
            if (this.type == BuildingType.Exchanger)
			{
				return "模式已粘贴".Translate();
			}
			if (this.type == BuildingType.Silo && GameMain.sandboxToolsEnabled)
			{
				return "模式已粘贴".Translate();
			}
		}
		return null;
	}
	/// <summary>
	/// Rounds half away from zero. For example, 2.5 gives 3, -2.5 gives -3, and 2.4 gives 2.
	/// </summary>
	private int _round2int(double d)
	{
		return (int)(d > 0.0 ? d + 0.5 : d - 0.5);
	}
}
