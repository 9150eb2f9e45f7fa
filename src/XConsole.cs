/*
 * Runs an in-game console window and an extra recipe-chain calculator. Update watches the keypad
 * and the O key to open the window. OnGUI draws the log and the input box, and any typed text that
 * contains a newline is passed to ExecuteCommand. Commands are stored in a static dictionary keyed
 * by name and are invoked as "-name param". Each handler returns text that is appended to the log
 * with rich-text color tags. Update and ConsoleWindow hand state to each other across frames
 * through the focused-control name, the Return flag and the fill flags. quantization_once
 * recursively expands a requested item rate into machines, power, sorters, raw sources and
 * surplus.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

// Token: 0x02000055 RID: 85
public class XConsole : MonoBehaviour
{
	// Token: 0x0600024D RID: 589 RVA: 0x0000E837 File Offset: 0x0000CA37
	private void Awake()
	{
		// The static command table is replaced before this instance registers its handlers, so
		// each Awake wipes any commands registered earlier, including those added by other
		// callers.
		XConsole.InitCommands();
		this.RegisterCommands();
	}

	// Token: 0x0600024E RID: 590 RVA: 0x0000E844 File Offset: 0x0000CA44
	private void Update()
	{
		// O acts as the unlock key: the number typed on the keypad since the last O press is
		// compared with password, then cleared. With password left at 0, pressing O with no digits
		// typed opens the console.
		if (Input.GetKeyDown(KeyCode.O))
		{
			if (this.num == this.password)
			{
				this.showConsole = true;
			}
			this.num = 0;
		}
		// Each keypad digit is appended to num in decimal. For example, pressing 1, 2 and 3 builds
		// 0→1→12→123.
		for (int i = 0; i < 10; i++)
		{
			if (Input.GetKeyDown(KeyCode.Keypad0 + i))
			{
				this.num = 10 * this.num;
				this.num += i;
			}
		}
		if (this.showConsole)
		{
			// Input is only handled while the command box had focus during the last GUI pass;
			// ConsoleWindow records that focus name.
			if (this.gui_focus_name == "cmdtext")
			{
				// The command box is a multi-line TextArea, so pressing Return inserts a newline
				// into commandText; that newline is the signal to submit.
				if (this.commandText.Contains("\n"))
				{
					this.commandText = this.commandText.Trim();
					this.commandText = this.commandText.Replace("\r\n", "");
					this.commandText = this.commandText.Replace("\r", "");
					this.commandText = this.commandText.Replace("\n", "");
					if (this.commandText.Length > 0)
					{
						this.ExecuteCommand(this.commandText);
					}
					else
					{
						this.consoleText += ">>\r\n";
					}
					this.commandText = "";
					// The scroll offset is pushed down by the full height of the log, which moves
					// the view toward the newest output.
					this.scv_pos += new Vector2(0f, this.consoleText_height);
				}
				else if (this.auto_fill)
				{
					// Completion only replaces the text; the auto_fill flag is cleared later in
					// ConsoleWindow after the caret is moved to the end.
					this.commandText = this.commandText.Trim();
					this.commandText = this.commandText.Replace("\r\n", "");
					this.commandText = this.commandText.Replace("\r", "");
					this.commandText = this.commandText.Replace("\n", "");
					if (this.commandText.Length > 0)
					{
						this.commandText = this.AutoFillCommand(this.commandText);
					}
				}
				float axis = Input.GetAxis("Mouse Wheel");
				if (axis != 0f)
				{
					// A positive wheel value steps to an older history entry, and a negative value
					// steps to a newer one.
					this.HistoryCommand((axis > 0f) ? true : false);
				}
			}
			// This is stored for ConsoleWindow, which puts focus back on the command box in the
			// same frame that Return is pressed.
			this.return_key = Input.GetKeyDown(KeyCode.Return);
		}
	}

	// Token: 0x170000B0 RID: 176
	// (get) Token: 0x0600024F RID: 591 RVA: 0x0000EA2A File Offset: 0x0000CC2A
	private float consoleText_height
	{
		get
		{
			// This is the height the whole log needs when wrapped at the window width minus the
			// 10-pixel area inset, using the skin's TextArea style. Update uses it to scroll to
			// the end.
			return this.gskin.GetStyle("TextArea").CalcHeight(new GUIContent(this.consoleText), this.consoleRect.width - 10f);
		}
	}

	// Token: 0x06000250 RID: 592 RVA: 0x0000EA5D File Offset: 0x0000CC5D
	private void OnGUI()
	{
		// The skin is applied on every GUI call, even while the console is hidden, so any other
		// OnGUI drawing in the same pass also uses it.
		GUI.skin = this.gskin;
		if (this.showConsole)
		{
			this.OnConsoleGUI();
		}
	}

	// Token: 0x06000252 RID: 594 RVA: 0x0000EA74 File Offset: 0x0000CC74
	private void OnConsoleGUI()
	{
		// The window returns its own rectangle, and storing it here is what keeps the drag
		// position between frames.
		this.consoleRect = GUI.Window(5540, this.consoleRect, new GUI.WindowFunction(this.ConsoleWindow), "Game Console");
	}

	// Token: 0x06000251 RID: 593 RVA: 0x0000EA94 File Offset: 0x0000CC94
	private void ConsoleWindow(int id)
	{
		// Only the top 20-pixel strip, minus the space for the close button, drags the window.
		GUI.DragWindow(new Rect(0f, 0f, this.consoleRect.width - 20f, 20f));
		GUILayout.BeginArea(new Rect(5f, 20f, this.consoleRect.width - 10f, this.consoleRect.height - 55f));
		this.scv_pos = GUILayout.BeginScrollView(this.scv_pos, false, false, new GUILayoutOption[0]);
		GUILayout.TextArea(this.consoleText, new GUILayoutOption[]
		{
			GUILayout.ExpandHeight(true)
		});
		GUILayout.EndScrollView();
		GUILayout.EndArea();
		// The name has to be set right before the TextArea so that focus checks and FocusControl
		// can find the command box.
		GUI.SetNextControlName("cmdtext");
		this.commandText = GUI.TextArea(new Rect(10f, this.consoleRect.height - 30f, this.consoleRect.width - 20f, 25f), this.commandText);
		if (GUI.changed)
		{
			// After each edit, anything shaped like <...> is removed, so typed text cannot add
			// color tags to a log that is itself built from such tags.
			this.commandText = Regex.Replace(this.commandText, "<.*?>", string.Empty);
		}
		if (this.auto_fill || this.history_fill)
		{
			this.auto_fill = false;
			this.history_fill = false;
			// After text is filled in by code, the editor state for the focused control is fetched
			// so the caret can be moved past the inserted text. The flags are cleared first so
			// this happens only once for each fill.
			TextEditor textEditor = (TextEditor)GUIUtility.GetStateObject(typeof(TextEditor), GUIUtility.keyboardControl);
			if (textEditor != null)
			{
				textEditor.MoveTextEnd();
			}
		}
		if (GUI.Button(new Rect(this.consoleRect.width - 20f, 1f, 19f, 19f), "×"))
		{
			// Closing the window resets its rectangle to 600×600 near the right edge, not to the
			// 800×880 starting size.
			this.consoleRect = new Rect((float)(Screen.width - 620), 20f, 600f, 600f);
			this.showConsole = false;
		}
		this.gui_focus_name = GUI.GetNameOfFocusedControl();
		if (this.return_key)
		{
			GUI.FocusControl("cmdtext");
		}
	}

	// Token: 0x06000255 RID: 597 RVA: 0x0000ED53 File Offset: 0x0000CF53
	public static void InitCommands()
	{
		// The dictionary is static and shared by every XConsole, so registrations are global.
		// Calling RegisterCommand before this leaves Commands null.
		XConsole.Commands = new Dictionary<string, XConsole.DCommandFunc>();
	}

	// Token: 0x06000256 RID: 598 RVA: 0x0000ED5F File Offset: 0x0000CF5F
	public static void RegisterCommand(string cmd, XConsole.DCommandFunc func)
	{
		// The indexer overwrites any handler already stored under the same name, so registering a
		// name again replaces it without an error.
		XConsole.Commands[cmd] = func;
	}

	// Token: 0x06000257 RID: 599 RVA: 0x0000ED6D File Offset: 0x0000CF6D
	public static void UnregisterCommand(string cmd)
	{
		XConsole.Commands.Remove(cmd);
	}

	// Token: 0x06000253 RID: 595 RVA: 0x0000ED7C File Offset: 0x0000CF7C
	private void ExecuteCommand(string cmd)
	{
		// A command enters history only the first time it is seen. Running it again does not move
		// it to the end.
		cmd = cmd.Trim();
		if (!this.history_cmds.Contains(cmd))
		{
			this.history_cmds.Add(cmd);
		}
		// The first key whose "-key " prefix or exact "-key" matches wins, in dictionary order.
		// The trailing space keeps "-exp" from matching a longer key that starts with "exp". For
		// example, "-giveitem 1001,5" calls giveitem with "1001,5".
		foreach (KeyValuePair<string, XConsole.DCommandFunc> command in XConsole.Commands)
		{
			string prefix = "-" + command.Key + " ";
			string exactName = "-" + command.Key;
			int prefixLength = prefix.Length;
			if (cmd.IndexOf(prefix) == 0)
			{
				string param = cmd.Substring(prefixLength, cmd.Length - prefixLength).Trim();
				this.consoleText = this.consoleText + ">> -<color=\"yellow\">" + command.Key + "</color> " + param + "\r\n";
				try
				{
					// A null result throws on Trim inside this try, so it is logged the same way
					// as an exception from the handler.
					string result = command.Value(param);
					if (result.Trim().Length < 1)
					{
						result = "Command succeed and has no return.";
					}
					this.consoleText = this.consoleText + ">> " + result + "\r\n";
				}
				catch (Exception ex)
				{
					string error = "An error has occured \r\n<color=\"#ff4040\">" + ex.ToString() + "</color>";
					this.consoleText = this.consoleText + ">> " + error + "\r\n";
				}
				return;
			}
			// A bare "-name" with no space calls the handler with an empty parameter.
			if (cmd == exactName)
			{
				this.consoleText = this.consoleText + ">> -<color=\"yellow\">" + command.Key + "</color>\r\n";
				try
				{
					string result = command.Value("");
					if (result.Trim().Length < 1)
					{
						result = "Command succeed and has no return.";
					}
					this.consoleText = this.consoleText + ">> " + result + "\r\n";
				}
				catch (Exception ex)
				{
					string error = "An error has occured \r\n<color=\"#ff4040\">" + ex.ToString() + "</color>";
					this.consoleText = this.consoleText + ">> " + error + "\r\n";
				}
				return;
			}
		}
		// Text without a leading dash, or with an unknown name, ends here and is echoed back with
		// a grey error line.
		this.consoleText = this.consoleText + ">> " + this.commandText + "\r\n";
		this.consoleText += ">> <color=\"grey\">Bad command.</color>\r\n";
	}

	// Token: 0x06000254 RID: 596 RVA: 0x0000F050 File Offset: 0x0000D250
	private string AutoFillCommand(string head)
	{
		// Fewer than two characters, such as just "-", are left as they are, so a lone dash does
		// not expand to every command.
		if (head.Length < 2)
		{
			return head;
		}
		string matches = "";
		foreach (string key in XConsole.Commands.Keys)
		{
			string candidate = "-" + key;
			// The match is case-sensitive and includes the dash. For example, "-u" collects
			// unlocktech, unlockrecipe and upsfix, joined by two spaces in dictionary order. With
			// one match, the result is the full command name.
			if (candidate.StartsWith(head))
			{
				matches = matches + candidate + "  ";
			}
		}
		if (string.IsNullOrEmpty(matches))
		{
			return head;
		}
		// This drops the trailing two-space separator after the last match.
		return matches.Remove(matches.LastIndexOf("  "));
	}

	// Token: 0x06000258 RID: 600 RVA: 0x0000F100 File Offset: 0x0000D300
	private void HistoryCommand(bool old)
	{
		// If the current text is not in history, index stays at Count. Stepping older then yields
		// the last entry, and stepping newer does nothing.
		int index = this.history_cmds.Count;
		for (int i = 0; i < this.history_cmds.Count; i++)
		{
			if (this.history_cmds[i] == this.commandText)
			{
				index = i;
				break;
			}
		}
		// With history [a,b,c] and text "b", older gives "a" and newer gives "c". At either end
		// the text stays unchanged.
		if (index - 1 >= 0 & old)
		{
			this.commandText = this.history_cmds[index - 1];
		}
		if (index + 1 < this.history_cmds.Count && !old)
		{
			this.commandText = this.history_cmds[index + 1];
		}
		// The flag is set even when the text did not change, so the caret is still moved to the
		// end on the next GUI pass.
		this.history_fill = true;
	}

	// Token: 0x06000259 RID: 601 RVA: 0x0000F198 File Offset: 0x0000D398
	private void RegisterCommands()
	{
		// Names are matched exactly and case-sensitively after the dash, so "itemIds" and
		// "recipeIds" must be typed with that capitalisation.
		XConsole.RegisterCommand("help", new XConsole.DCommandFunc(this.HelpCommand));
		XConsole.RegisterCommand("giveitem", new XConsole.DCommandFunc(this.GiveItem));
		XConsole.RegisterCommand("unlocktech", new XConsole.DCommandFunc(this.UnlockTech));
		XConsole.RegisterCommand("unlockrecipe", new XConsole.DCommandFunc(this.UnlockRecipe));
		XConsole.RegisterCommand("exp", new XConsole.DCommandFunc(this.OpCounter));
		XConsole.RegisterCommand("getsand", new XConsole.DCommandFunc(this.GetSand));
		XConsole.RegisterCommand("upsfix", new XConsole.DCommandFunc(this.UpsFix));
		XConsole.RegisterCommand("fpsfix", new XConsole.DCommandFunc(this.FpsFix));
		XConsole.RegisterCommand("itemIds", new XConsole.DCommandFunc(this.ItemIds));
		XConsole.RegisterCommand("recipeIds", new XConsole.DCommandFunc(this.RecipeIds));
	}

	// Token: 0x0600025A RID: 602 RVA: 0x0000F334 File Offset: 0x0000D534
	private string HelpCommand(string param)
	{
		// Lists every registered name in dictionary order, including any added outside this
		// method.
		string help = "有效的命令有：\r\n";
		foreach (KeyValuePair<string, XConsole.DCommandFunc> command in XConsole.Commands)
		{
			string line = "     -" + command.Key + "\r\n";
			help += line;
		}
		return help;
	}

	// Token: 0x0600025B RID: 603 RVA: 0x0000F3A8 File Offset: 0x0000D5A8
	private string GiveItem(string param)
	{
		// The player check is shared by most handlers and returns a message instead of throwing
		// when no game is loaded.
		if (GameMain.mainPlayer == null)
		{
			return "not in game!";
		}
		// The parameter is split at the first comma only, so "1001,5" gives item 1001 and count 5.
		// Text with no comma yields one part and is rejected.
		string[] array = param.Split(new char[]
		{
			','
		}, 2);
		if (array.Length != 2)
		{
			return "invalid param";
		}
		int itemId = 0;
		int count = 0;
		// Parse results are ignored: a field that fails to parse stays 0 and ends at "zero param".
		int.TryParse(array[0], out itemId);
		int.TryParse(array[1], out count);
		if (itemId > 0 && count > 0)
		{
			GameMain.mainPlayer.TryAddItemToPackage(itemId, count, 0, true, 0, false);
			if (GameMain.gameScenario != null)
			{
				// Each console action reports its own code to the scenario: 1 for items, 2 for
				// techs, 3 for recipes and 4 for sand.
				GameMain.gameScenario.NotifyOnUseConsole(1, itemId, count, -1, -1);
			}
			return "ok";
		}
		return "zero param";
	}

	// Token: 0x0600025C RID: 604 RVA: 0x0000F43C File Offset: 0x0000D63C
	private string UnlockTech(string param)
	{
		if (GameMain.mainPlayer == null)
		{
			return "not in game!";
		}
		int techId = 0;
		// Zero, negative and unparsable IDs are all rejected. No check is made here that the ID
		// exists.
		int.TryParse(param, out techId);
		if (techId > 0)
		{
			GameMain.history.UnlockTech(techId);
			if (GameMain.gameScenario != null)
			{
				GameMain.gameScenario.NotifyOnUseConsole(2, techId, -1, -1, -1);
			}
			return "ok";
		}
		return "invalid param";
	}

	// Token: 0x0600025D RID: 605 RVA: 0x0000F490 File Offset: 0x0000D690
	private string UnlockRecipe(string param)
	{
		if (GameMain.mainPlayer == null)
		{
			return "not in game!";
		}
		int recipeId = 0;
		// Follows the same pattern as UnlockTech but calls the recipe unlock and reports code 3.
		int.TryParse(param, out recipeId);
		if (recipeId > 0)
		{
			GameMain.history.UnlockRecipe(recipeId);
			if (GameMain.gameScenario != null)
			{
				GameMain.gameScenario.NotifyOnUseConsole(3, recipeId, -1, -1, -1);
			}
			return "ok";
		}
		return "invalid param";
	}

	// Token: 0x0600025E RID: 606 RVA: 0x0000F4E4 File Offset: 0x0000D6E4
	private string OpCounter(string param)
	{
		// Reads the global counter and formats it with thousands separators, ignoring the
		// parameter.
		return "游戏经验值：" + GlobalObject.opCounter.ToString("#,##0");
	}

	// Token: 0x0600025F RID: 607 RVA: 0x0000F508 File Offset: 0x0000D708
	private string GetSand(string param)
	{
		if (GameMain.mainPlayer == null)
		{
			return "not in game!";
		}
		long sand = 0L;
		// The amount is added to the current sand count, not assigned. It is parsed as a long but
		// passed to the scenario cast to int.
		long.TryParse(param, out sand);
		if (sand > 0L)
		{
			GameMain.mainPlayer.SetSandCount(GameMain.mainPlayer.sandCount + sand);
			if (GameMain.gameScenario != null)
			{
				GameMain.gameScenario.NotifyOnUseConsole(4, (int)sand, -1, -1, -1);
			}
			return "ok";
		}
		return "invalid param";
	}

	// Token: 0x06000260 RID: 608 RVA: 0x0000F568 File Offset: 0x0000D768
	private string UpsFix(string param)
	{
		int ups = 0;
		// Only whole numbers from 0 to 240 inclusive are accepted. Anything else, including an
		// empty parameter, still sets the value, to 0.
		if (int.TryParse(param, out ups) && ups >= 0 && ups <= 240)
		{
			FPSController.SetFixUPS((double)ups);
			return "ok! UpsFix set to " + ups;
		}
		FPSController.SetFixUPS(0.0);
		return "invalid param, UpsFix set to 0";
	}

	// Token: 0x06000261 RID: 609 RVA: 0x0000F5B4 File Offset: 0x0000D7B4
	private string FpsFix(string param)
	{
		float ratio = 0f;
		float.TryParse(param, out ratio);
		// Ratios from 0.05 to 5.0 are accepted, and anything else falls back to 0.5. Both paths
		// also reset the fixed UPS to 0, so this command replaces an earlier upsfix.
		if ((double)ratio >= 0.05 && (double)ratio <= 5.0)
		{
			FPSController.SetFixRatio((double)ratio);
			FPSController.SetFixUPS(0.0);
			return "ok! Fps/Ups set to " + ratio;
		}
		FPSController.SetFixRatio(0.5);
		FPSController.SetFixUPS(0.0);
		return "invalid param, Fps/Ups set to 0.5";
	}

	// Token: 0x06000262 RID: 610 RVA: 0x0000F620 File Offset: 0x0000D820
	private string ItemIds(string param)
	{
		ItemProto[] dataArray = LDB.items.dataArray;
		string list = "\r\n";
		for (int i = 0; i < dataArray.Length; i++)
		{
			// One line per entry in database order, in the form "ID  name", preceded by a leading
			// line break.
			list = string.Concat(new object[] { list, dataArray[i].ID, "  ", dataArray[i].name, "\r\n" });
		}
		return list;
	}

	// Token: 0x06000263 RID: 611 RVA: 0x0000F69C File Offset: 0x0000D89C
	private string RecipeIds(string param)
	{
		RecipeProto[] dataArray = LDB.recipes.dataArray;
		string list = "\r\n";
		for (int i = 0; i < dataArray.Length; i++)
		{
			// Follows the same layout as ItemIds, but for recipes.
			list = string.Concat(new object[] { list, dataArray[i].ID, "  ", dataArray[i].name, "\r\n" });
		}
		return list;
	}


	/// <summary>
	/// Adds the production plan for amount per minute of item to str and returns the extended text.
	/// The dictionaries and total_power are shared through the whole recursion, and level 0 marks
	/// the top call, which appends the summaries. Each recursion step adds one to level, and going
	/// past 32 throws, which stops cyclic recipe chains.
	/// </summary>
	private string quantization_once(string str, SortedDictionary<int, double>total_amount, SortedDictionary<int, double> total_recipe, Dictionary<int, double> total_excess, ref long total_power, ItemProto[] machines, ItemProto item, double amount, List<int> prefer, int level, int asmType, bool useInt, bool mine1117, bool mine1116, bool mine1120, bool mine1121, bool mine1011, bool xgl, bool ofs)
	{
		// The exception message marks a recipe loop. Since it is thrown rather than returned, the
		// caller must catch it.
		if (level > 32)
		{
			throw new Exception("配方循环");
		}
		RecipeProto recipeProto = null;
		int j = 0;
		// Recipes are picked in the order of prefer, not the order of item.recipes. The first
		// preferred ID that this item can be made by is used. Otherwise the search falls back to
		// maincraft below.
		while (j < prefer.Count)
		{
			recipeProto = item.recipes.Find((RecipeProto iter) => iter.ID == prefer[j]);
			if (recipeProto != null)
			{
				break;
			}
			int next = j + 1;
			j = next;
		}
		// The per-tick work energy of items 2011, 2012 and 2013 is scaled by 60. These are the
		// three sorter tiers counted under keys -20001, -20002 and -20003.
		long sorterPower1 = LDB.items.Select(2011).prefabDesc.workEnergyPerTick * 60L;
		long sorterPower2 = LDB.items.Select(2012).prefabDesc.workEnergyPerTick * 60L;
		long sorterPower3 = LDB.items.Select(2013).prefabDesc.workEnergyPerTick * 60L;
		int key;
		Dictionary<int, double> excess;
		// Unless ofs is set, byproduct surplus left by earlier recipes is used up first. For
		// example, with excess 30 and demand 50, offset is 30, 20 is still to be produced, and the
		// excess entry is removed.
		if (!ofs)
		{
			double offset = 0.0;
			if (total_excess.ContainsKey(item.ID) && total_excess[item.ID] > 0.0)
			{
				offset = Math.Min(total_excess[item.ID], amount);
				excess = total_excess;
				key = item.ID;
				excess[key] -= offset;
				// A tolerance is used instead of zero so that floating-point leftovers do not keep
				// empty entries in the surplus summary.
				if (total_excess[item.ID] <= 1E-09)
				{
					total_excess.Remove(item.ID);
				}
			}
			amount -= offset;
			if (offset > 0.0)
			{
				if (amount > 0.0)
				{
					str = str + "<color=red>抵消 " + offset + "/min 【" + item.name + "】</color> 仍需生产：" + amount.ToString("0.###") + "/min\r\n";
				}
				else
				{
					str = str + "<color=red>抵消 " + offset + "/min 【" + item.name + "】</color> 抵消完\r\n";
				}
			}
			if (amount <= 0.0)
			{
				return str;
			}
		}
		if (!total_amount.ContainsKey(item.ID))
		{
			total_amount[item.ID] = 0.0;
		}
		SortedDictionary<int, double> totals = total_amount;
		key = item.ID;
		// total_amount holds the demand after any offset, summed over every place the item appears
		// in the chain.
		totals[key] += amount;
		if (recipeProto == null)
		{
			recipeProto = item.maincraft;
		}

        // For item 1003, only maincraft is allowed, and only when its ID is in prefer. Otherwise
        // the item is treated as a raw source.
        if (item.ID == 1003)                                                        //分形硅制浆单独处理
        {
            recipeProto = null;
            if (prefer.Contains(item.maincraft.ID))
            {
				recipeProto = item.maincraft;
			}
        }

        // The mine flags force these items to be treated as sourced rather than crafted, so they
        // are counted as raw demand and not expanded further.
        if (item.ID == 1117 & mine1117)
        {
			recipeProto = null;
		}

		if (item.ID == 1116 & mine1116)
		{
			recipeProto = null;
		}

		if (item.ID == 1120 & mine1120)
		{
			recipeProto = null;
		}

		if (item.ID == 1121 & mine1121)
		{
			recipeProto = null;
		}

		if (item.ID == 1011 & mine1011)
		{
			recipeProto = null;
		}

		if (recipeProto == null)
		{
			// Raw sources are stored under the negated item ID with a per-minute amount, not a
			// machine count. This keeps them apart from the positive recipe keys.
			if (!total_recipe.ContainsKey(-item.ID))
			{
				total_recipe[-item.ID] = 0.0;
			}
			totals = total_recipe;
			key = -item.ID;
			totals[key] += amount;
			if (item.Type == EItemType.Resource || item.ID == 1116 || item.ID == 1117) //针对可突破采矿机进行单独处理
			{
				ItemProto miner = null;
				double count = 0.0;
				if (item.ID == 1000 || item.ID == 1116)
				{
					miner = LDB.items.Select(2306);
					// The rate per machine is 60 / (minerPeriod / 600000). For example, with
					// minerPeriod 600000, one machine covers 60 per minute, so 120 per minute
					// needs 2.
					count = amount / (60.0 / ((double)miner.prefabDesc.minerPeriod / 600000.0));
					if (useInt)
					{
						count = Math.Ceiling(count);
					}
					long power = (long)(count * (double)miner.prefabDesc.workEnergyPerTick * 60.0 + 0.5);
					total_power = total_power + power;
					StringBuilderUtility.WriteKMG1000(sb_watt, 8, power, true);
					str = str + "采集【<color=yellow>" + item.name + "</color>】<color=yellow>" + miner.name + "</color>x" + count.ToString("0.###");
					str = str + "    能耗 " + sb_watt.ToString().Trim() + "\r\n";
				}
				else if (item.ID == 1007)
				{
					miner = LDB.items.Select(2307);
					// Item 1007 is sized at 2 per second per unit. The existing comment explains
					// why power uses a sixth of that count.
					count = amount / 60.0 / 2.0;
					if (useInt)
					{
						count = Math.Ceiling(count);
					}
					long power = (long)(count / 6.0 * (double)miner.prefabDesc.workEnergyPerTick * 60.0 + 0.5);  //原油涌泉每6个消耗完全相当于电力井
					total_power = total_power + power;
					StringBuilderUtility.WriteKMG1000(sb_watt, 8, power, true);
					str = str + "采集【<color=yellow>" + item.name + "</color>】" + (amount / 60.0).ToString("0.###") + "/s 约 <color=yellow>" + miner.name + "</color>x" + count.ToString("0.###");
					str = str + "    能耗 " + sb_watt.ToString().Trim() + "\r\n";
				}
				else
				{
					miner = LDB.items.Select(2301);
					count = amount / (60.0 / ((double)miner.prefabDesc.minerPeriod / 600000.0)); //x个采矿环才能完全消耗
					// One item-2301 machine is counted for every six rings. For example, 12 rings
					// give 2 machines, and power is based on the machine count.
					double minerCount = count / 6.0;
					if (useInt)
					{
						minerCount = Math.Ceiling(minerCount);
						count = Math.Ceiling(count);
					}
					long power = (long)(minerCount * (double)miner.prefabDesc.workEnergyPerTick * 60.0 + 0.5);
					total_power = total_power + power;
					StringBuilderUtility.WriteKMG1000(sb_watt, 8, power, true);
					str = str + "采集【<color=yellow>" + item.name + "</color>】采矿环x" + count.ToString("0.###") + "  <color=yellow>" + miner.name + "</color>x" + minerCount.ToString("0.###"); //输出区别于配方
					str = str + "    能耗 " + sb_watt.ToString().Trim() + "\r\n";
				}
			}
			else if (item.ID == 1208)
			{
				ItemProto star = null;
				star = LDB.items.Select(2208);//使用人造恒星
				// The count is rounded to two decimals before any ceiling. Its output is added to
				// total_power, even though it is labelled as Dyson-sphere generation.
				double starCount = amount / 60.0 * (star.prefabDesc.powerProductHeat / (star.prefabDesc.genEnergyPerTick * 60.0 * 25.0));
				starCount = Math.Round(starCount * 100.0) / 100.0;
				if (useInt)
				{
					starCount = Math.Ceiling(starCount);
				}
				long power = (long)(starCount * (double)star.prefabDesc.genEnergyPerTick * 60.0 * 25.0 + 0.5);
				total_power = total_power + power;
				StringBuilderUtility.WriteKMG1000(sb_watt, 8, power, true);
				str = str + "生成【<color=yellow>" + item.name + "</color>】<color=yellow>" + star.name + "</color>x" + starCount.ToString("0.###");
				if (!xgl)
				{
					ItemProto catalyst = LDB.items.Select(star.prefabDesc.powerCatalystId);
					if (catalyst != null)
					{
						str = str + " 需要：【<color=yellow>" + catalyst.name + "</color>】" + (starCount * 0.25).ToString("0.###") + "/min";
						str = str + "    能耗（戴森球） " + sb_watt.ToString().Trim() + "\r\n";
						// Unless xgl is set, the star's catalyst is added to the plan at a quarter
						// per star per minute, one level deeper.
						str = this.quantization_once(str, total_amount, total_recipe, total_excess, ref total_power, machines, catalyst, starCount * 0.25, prefer, level + 1, asmType, useInt, mine1117, mine1116, mine1120, mine1121, mine1011, xgl, ofs);
					}
				}
			}
			else if (item.ID == 1120 || item.ID == 1121 || item.ID == 1011) //针对星际物资收集塔进行单独处理
			{
				str += "轨道收集：";
				str += "【<color=yellow>";
				str += item.name;
				str += "</color>】";
				str += amount.ToString("0.###");
				str += "/min\r\n";
			}
			else
			{
				str += "需求：";
				str += "【<color=yellow>";
				str += item.name;
				str += "</color>】";
				str += amount.ToString("0.###");
				str += "/min\r\n";
			}
			// The summaries are only added in the recipe branch, so a request whose top item
			// resolves to a raw source returns without them.
			return str;
		}
		else
		{
			double perSecond = amount / 60.0;
			double craftsPerSecond = 60.0 / (double)recipeProto.TimeSpend;
			double machineCount = 0.0;
			for (j = 0; j < recipeProto.Results.Length; j++)
			{
				if (recipeProto.Results[j] == item.ID)
				{
					// Machines = (per-second demand) / (crafts per second) / (units per craft).
					// For example, 60/min with TimeSpend 60 and one unit gives 1/1/1 = 1. If the
					// item appears more than once among the results, the last match wins.
					machineCount = perSecond / craftsPerSecond / (double)recipeProto.ResultCounts[j];
				}
			}
			// machines is indexed by recipe type, so it must have an entry for every type that can
			// be reached. A null entry leads to speed 0 and the exception at the end.
			ItemProto machine = machines[(int)recipeProto.Type];
			double speed = ((machine != null) ? ((double)machine.prefabDesc.assemblerSpeed / 10000.0) : 0.0);
			if (speed == 0.0)
			{
				speed = ((machine != null) ? ((double)machine.prefabDesc.labAssembleSpeed / 10000.0) : 0.0);
			}
            if (recipeProto.Type == ERecipeType.Fractionate)                        //分馏塔强制30/min
            {
                // Fractionation ignores the machine's speed and uses a fixed rate of 30.
                speed = 30;
            }

            if (speed > 0.0)
			{
				machineCount /= speed;
				if (useInt)
				{
					// Rounding up happens before the rates are computed, so inputs and byproducts
					// are sized for whole machines and can exceed the exact need.
					machineCount = Math.Ceiling(machineCount);
				}
				if (machineCount > 0.0 && machine != null)
				{
					if (!total_recipe.ContainsKey(recipeProto.ID))
					{
						total_recipe[recipeProto.ID] = 0.0;
					}
					totals = total_recipe;
					key = recipeProto.ID;
					totals[key] += machineCount;
					str = str + "公式【<color=yellow>" + recipeProto.name + "</color>】<color=yellow>" + machine.name + "</color>x" + machineCount.ToString("0.###") + "  需求：";
					// Crafts per minute across all machines. Continuing the example, 3600/60 ×
					// speed 1 × 1 machine = 60, and each input or output rate is its count per
					// craft times this value.
					double craftRate = 3600.0 / (double)recipeProto.TimeSpend * speed * machineCount;
					long machinePower = (long)(machineCount * (double)machine.prefabDesc.workEnergyPerTick * 60.0 + 0.5);
					long sorterPower = 0L;
					for (int k = 0; k < recipeProto.Items.Length; k++)
					{
						ItemProto input = LDB.items.Select(recipeProto.Items[k]);
						double inputRate = (double)recipeProto.ItemCounts[k] * craftRate;
						if (recipeProto.Type != ERecipeType.Fractionate && recipeProto.Type != ERecipeType.Exchange && recipeProto.Type != ERecipeType.PhotonStore)
						{
							double perMachine = inputRate / machineCount;
							double slot = (double)(k + 1);
							// For a slot at position k+1, the per-machine rate picks the tier:
							// below 90/(k+1) is tier 1, below 180/(k+1) is tier 2, otherwise tier
							// 3. For example, 60/min on the second input exceeds 45 but is under
							// 90, so tier 2. One sorter is counted per machine.
							if (perMachine < 90.0 / slot)
							{
								sorterPower += (long)(sorterPower1 * (double)machineCount + 0.5);
								if (!total_recipe.ContainsKey(-20001))
								{
									total_recipe[-20001] = 0.0;
								}
								total_recipe[-20001] += machineCount;
							}
							else if (perMachine < 180.0 / slot)
							{
								sorterPower += (long)(sorterPower2 * (double)machineCount + 0.5);
								if (!total_recipe.ContainsKey(-20002))
								{
									total_recipe[-20002] = 0.0;
								}
								total_recipe[-20002] += machineCount;
							}
							else
							{
								sorterPower += (long)(sorterPower3 * (double)machineCount + 0.5);
								if (!total_recipe.ContainsKey(-20003))
								{
									total_recipe[-20003] = 0.0;
								}
								total_recipe[-20003] += machineCount;
							}
						}
						str = str + "【<color=yellow>" + input.name + "</color>】" + inputRate.ToString("0.###") + "/min";
						if (k < recipeProto.Items.Length - 1)
						{
							str += " +";
						}
					}
					// Outputs use the same tier rule, and every result other than the requested
					// item is added to the shared surplus. Later calls use that surplus when ofs
					// is off.
					for (int l = 0; l < recipeProto.Results.Length; l++)
					{
						double outputRate = (double)recipeProto.ResultCounts[l] * craftRate;
						if (recipeProto.Type != ERecipeType.Fractionate && recipeProto.Type != ERecipeType.Exchange && recipeProto.Type != ERecipeType.PhotonStore)
						{
							double perMachine = outputRate / machineCount;
							double slot = (double)(l + 1);
							if (perMachine < 90.0 / slot)
							{
								sorterPower += (long)(sorterPower1 * (double)machineCount + 0.5);
								if (!total_recipe.ContainsKey(-20001))
								{
									total_recipe[-20001] = 0.0;
								}
								total_recipe[-20001] += machineCount;
							}
							else if (perMachine < 180.0 / slot)
							{
								sorterPower += (long)(sorterPower2 * (double)machineCount + 0.5);
								if (!total_recipe.ContainsKey(-20002))
								{
									total_recipe[-20002] = 0.0;
								}
								total_recipe[-20002] += machineCount;
							}
							else
							{
								sorterPower += (long)(sorterPower3 * (double)machineCount + 0.5);
								if (!total_recipe.ContainsKey(-20003))
								{
									total_recipe[-20003] = 0.0;
								}
								total_recipe[-20003] += machineCount;
							}
						}
						if (recipeProto.Results[l] != item.ID)
						{
							if (!total_excess.ContainsKey(recipeProto.Results[l]))
							{
								total_excess[recipeProto.Results[l]] = 0.0;
							}
							excess = total_excess;
							key = recipeProto.Results[l];
							excess[key] += outputRate;
						}
					}
					total_power = total_power + machinePower;
					total_power = total_power + sorterPower;
					// When no sorters were counted, because the recipe type is excluded, only the
					// machine power is printed.
					if (sorterPower == 0L)
					{
						StringBuilderUtility.WriteKMG1000(sb_watt, 8, machinePower, true);
						str = str + "    能耗 " + sb_watt.ToString().Trim() + "\r\n";
					}
					else
					{
						StringBuilderUtility.WriteKMG1000(sb_watt, 8, machinePower, true);
						str = str + "    能耗 " + sb_watt.ToString().Trim() + " + ";
						StringBuilderUtility.WriteKMG1000(sb_watt, 8, sorterPower, true);
						str = str + sb_watt.ToString().Trim() + "\r\n";
					}
					// Inputs are expanded after this recipe's line, so the text is written
					// depth-first, with each ingredient's chain directly below the recipe that
					// uses it.
					for (int m = 0; m < recipeProto.Items.Length; m++)
					{
						ItemProto input = LDB.items.Select(recipeProto.Items[m]);
						double inputRate = (double)recipeProto.ItemCounts[m] * craftRate;
						str = this.quantization_once(str, total_amount, total_recipe, total_excess, ref total_power, machines, input, inputRate, prefer, level + 1, asmType, useInt, mine1117, mine1116, mine1120, mine1121, mine1011, xgl, ofs);
					}
					if (level == 0)
					{
						if (total_recipe.Count > 0)
						{
							str += "\r\n设施统计：\r\n";
							// total_recipe is a SortedDictionary, so each of the three passes
							// prints in ascending key order: recipes first, then sorter tiers,
							// then raw sources.
							foreach (KeyValuePair<int, double> entry in total_recipe)
							{
								if (entry.Key > 0)
								{
									RecipeProto recipe = LDB.recipes.Select(entry.Key);
									ItemProto facility = machines[(int)recipe.Type];
									str = str + "【<color=yellow>" + recipe.name + "</color>】【<color=yellow>" + facility.name + "</color>】x " + entry.Value.ToString("0.###") + "\r\n";
								}
							}
							foreach (KeyValuePair<int, double> entry in total_recipe)
							{
								if (entry.Key == -20001)
								{
									ItemProto sorter = LDB.items.Select(2011);
									str = str + "【<color=yellow>" + sorter.name + "</color>】x " + entry.Value.ToString("0.###") + "\r\n";
								}
								else if (entry.Key == -20002)
								{
									ItemProto sorter = LDB.items.Select(2012);
									str = str + "【<color=yellow>" + sorter.name + "</color>】x " + entry.Value.ToString("0.###") + "\r\n";
								}
								else if (entry.Key == -20003)
								{
									ItemProto sorter = LDB.items.Select(2013);
									str = str + "【<color=yellow>" + sorter.name + "</color>】x " + entry.Value.ToString("0.###") + "\r\n";
								}
							}
							foreach (KeyValuePair<int, double> entry in total_recipe)
							{
								// The range check picks the negated item IDs of raw sources and
								// leaves out the sorter keys below -12000.
								if (entry.Key < 0 && entry.Key > -12000)
								{
									int itemId = -entry.Key;
									ItemProto source = LDB.items.Select(itemId);
									double value = entry.Value;
									if (source != null)
                                    {
										if (source.Type == EItemType.Resource || source.ID == 1116 || source.ID == 1117) //针对可突破采矿机进行单独处理
										{
											ItemProto miner = null;
											double count = 0.0;
											if (itemId == 1000 || itemId == 1116)
											{
												miner = LDB.items.Select(2306);
												count = value / (60.0 / ((double)miner.prefabDesc.minerPeriod / 600000.0));
												if (useInt)
												{
													count = Math.Ceiling(count);
												}
												str = str + "【<color=yellow>" + source.name + "</color>】【<color=yellow>" + miner.name + "</color>】x" + count.ToString("0.###") + "\r\n";
											}
											else if (itemId == 1007)
											{
												miner = LDB.items.Select(2307);
												count = value / 60.0 / 2.0;
												if (useInt)
												{
													count = Math.Ceiling(count);
												}
												// For this item, count is computed but the line
												// reports the per-second rate instead.
												str = str + "【<color=yellow>" + source.name + "</color>】【原油涌泉】" + (value / 60.0).ToString("0.###") + "/s\r\n";
											}
											else
											{
												miner = LDB.items.Select(2301);
												count = value / (60.0 / ((double)miner.prefabDesc.minerPeriod / 600000.0));
												double minerCount = count / 6.0;
												if (useInt)
												{
													minerCount = Math.Ceiling(minerCount);
													count = Math.Ceiling(count);
												}
												str = str + "【<color=yellow>" + source.name + "</color>】【采矿环】x" + count.ToString("0.###") + " 【<color=yellow>" + miner.name + "</color>】x" + minerCount.ToString("0.###") + "\r\n";
											}
										}
										else if (itemId == 1208)
										{
											ItemProto star = null;
											star = LDB.items.Select(2208);
											double starCount = value / 60.0 * (star.prefabDesc.powerProductHeat / (star.prefabDesc.genEnergyPerTick * 60.0 * 25.0));
											starCount = Math.Round(starCount * 100.0) / 100.0;
											if (useInt)
											{
												starCount = Math.Ceiling(starCount);
											}
											str = str + "【<color=yellow>" + source.name + "</color>】【<color=yellow>" + star.name + "</color>】x" + starCount.ToString("0.###") + "\r\n";
										}
										else if (itemId == 1120 || itemId == 1121 || itemId == 1011) //针对星际物资收集塔进行单独处理
										{
											str = str + "【<color=yellow>" + source.name + "</color>】【<color=yellow>" + LDB.items.Select(2105).name + "</color>】" + value.ToString("0.###") + "/min\r\n";
										}
										else
										{
											// A sourced item that is not a resource, 1208 or an
											// orbital item is listed as having an unknown source,
											// with its per-minute amount.
											str = str + "【<color=yellow>" + source.name + "</color>】未知来源 " + value.ToString("0.###") + "/min\r\n";
										}
									}
								}
							}
						}
						if (total_amount.Count > 0)
						{
							str += "\r\n产物统计：\r\n";
							foreach (KeyValuePair<int, double> entry in total_amount)
							{
								ItemProto product = LDB.items.Select(entry.Key);
								str = str + "【<color=yellow>" + product.name + "</color>】" + entry.Value.ToString("0.###") + "/min\r\n";
							}
						}
						if (total_excess.Count > 0)
						{
							str += "\r\n过剩统计：\r\n";
							foreach (KeyValuePair<int, double> entry in total_excess)
							{
								ItemProto excessItem = LDB.items.Select(entry.Key);
								str = str + "【<color=yellow>" + excessItem.name + "</color>】" + entry.Value.ToString("0.###") + "/min\r\n";
							}
						}
					}
					return str;
				}
				// This is reached when the computed count is 0 or the machine is null, for example
				// when no recipe result matches the item.
				throw new Exception("机器数量为0，错误");
			}
		}
		// This is reached when speed is still 0: no assembler or lab speed was found, and the
		// recipe is not fractionation.
		throw new Exception("机器无效，错误");
	}


	// Token: 0x04000518 RID: 1304
	private static Dictionary<string, XConsole.DCommandFunc> Commands;

	// Token: 0x04000519 RID: 1305
	public GUISkin gskin;

	// Token: 0x0400051A RID: 1306
	public int password;

	// Token: 0x0400051C RID: 1308
	public bool showConsole;

	// Token: 0x0400051E RID: 1310
	private Rect consoleRect = new Rect((float)(Screen.width - 820), 10f, 800f, 880f);

	// Token: 0x04000521 RID: 1313
	private int num;

	// Token: 0x04000522 RID: 1314
	private string consoleText = "";

	// Token: 0x04000523 RID: 1315
	private string commandText = "";

	// Token: 0x04000524 RID: 1316
	private string gui_focus_name = "";

	// Token: 0x04000525 RID: 1317
	private List<string> history_cmds = new List<string>();

	// Token: 0x04000526 RID: 1318
	private bool return_key;

	// Token: 0x04000527 RID: 1319
	private bool auto_fill;

	// Token: 0x04000528 RID: 1320
	private bool history_fill;

	// Token: 0x04000529 RID: 1321
	private Vector2 scv_pos;

	// Token: 0x0400052A RID: 1322
	private StringBuilder sb_watt = new StringBuilder("         W", 16);

	// Token: 0x0200005F RID: 95
	// (Invoke) Token: 0x06000303 RID: 771
	public delegate string DCommandFunc(string param);
}
