/*
 * Provides static immediate-mode GUI helpers for debug views. Each method draws with Unity's GUI
 * and GUILayout calls when it is invoked, so callers use it from OnGUI and must pair every Begin
 * call with its End call. A few static fields carry state from one frame to the next: scroll
 * positions for each panel, the backdrop size, the current indent depth, a page offset for each
 * collection, the selected slot of each pool and one saved color. Field reads the indent depth to
 * set its label width. Array and Pool share the page offsets, and Pool calls Field, Title, Array
 * and the indent helpers to build its view of a pool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class DGUI
{
    /// <summary>
    /// Width in pixels of the label column in Field. The current indent is subtracted from it, so
    /// the values in nested blocks line up with the values in outer blocks.
    /// </summary>
    public static int fieldWidth = 130;

    public static Color color
    {
        get
        {
            return GUI.color;
        }
        set
        {
            GUI.color = value;
        }
    }

    /// <summary>
    /// Replaces only the color channels and keeps the current alpha, so a fade set through alpha
    /// survives a change of tint.
    /// </summary>
    public static Color rgb
    {
        get
        {
            return GUI.color;
        }
        set
        {
            Color c = value;
            c.a = GUI.color.a;
            GUI.color = c;
        }
    }

    public static float alpha
    {
        get
        {
            return GUI.color.a;
        }
        set
        {
            Color c = GUI.color;
            c.a = value;
            GUI.color = c;
        }
    }

    /// <summary>
    /// Only one color is saved, not a stack. A second MarkColor before RevertColor overwrites the
    /// first. Pool marks the color before its grid and reverts at its very end.
    /// </summary>
    static public void MarkColor()
    {
        markedColor = GUI.color;
    }

    static public void RevertColor()
    {
        GUI.color = markedColor;
    }


    /// <summary>
    /// Running indent in pixels, 16 for each open indent block. BeginIndentBlock and EndIndentBlock
    /// must be paired, or later Field labels get the wrong width.
    /// </summary>
    private static int indented = 0;
    private static Color markedColor = Color.white;


    #region Debug panels
    /// <summary>
    /// Scroll offsets keyed by the caller's panel id, so each panel keeps its scroll position
    /// across frames. The dictionary is created on first use.
    /// </summary>
    private static Dictionary<int, Vector2> svDebugPanels;

    public static void BeginDebugPanel(int id)
    {
        if (svDebugPanels == null)
        {
            svDebugPanels = new Dictionary<int, Vector2>();
        }

        // The backdrop is drawn before the layout starts, using the largest size measured by
        // EndDebugPanel in earlier calls. The color is restored so the panel content is not
        // tinted.
        Color oldcolor = GUI.color;

        GUI.color = new Color(0f, 0f, 0f, 0.8f);
        GUI.DrawTexture(backrect, Texture2D.whiteTexture);
        GUI.color = oldcolor;

        GUILayout.BeginHorizontal(GUILayout.MinHeight(Screen.height));
        GUILayout.Space(8);
        GUILayout.BeginVertical();
        GUILayout.Space(6);

        var scrollPos = Vector2.zero;
        // On a miss, TryGetValue leaves the default zero vector, so a new panel starts scrolled to
        // the top.
        svDebugPanels.TryGetValue(id, out scrollPos);

        // Storing the position returned by BeginScrollView is what makes scrolling persist from
        // one frame to the next.
        svDebugPanels[id] = GUILayout.BeginScrollView(scrollPos);
        GUILayout.BeginHorizontal();
        GUILayout.BeginVertical();
    }

    /// <summary>
    /// Backdrop rectangle anchored at the screen origin and shared by all panels. It only grows,
    /// and it starts at zero size, so the first BeginDebugPanel draws nothing visible.
    /// </summary>
    private static Rect backrect = new Rect(0, 0, 0, 0);

    public static void EndDebugPanel()
    {
        // Closes the groups in the exact reverse order that BeginDebugPanel opened them, including
        // the 8-pixel right margin that mirrors the left one.
        GUILayout.EndVertical();
        GUILayout.Space(8);
        GUILayout.EndHorizontal();

        GUILayout.EndScrollView();
        GUILayout.Space(6);
        GUILayout.EndVertical();
        GUILayout.EndHorizontal();

        // Measures the outermost horizontal group just closed, adds 10 pixels of width and grows
        // the backdrop to fit. The backdrop never shrinks, so it keeps its size after the content
        // gets smaller.
        Rect lastGUILayoutRect = GUILayoutUtility.GetLastRect();
        lastGUILayoutRect.width += 10f;
        if (lastGUILayoutRect.width > backrect.width)
        {
            backrect.width = lastGUILayoutRect.width;
        }
        if (lastGUILayoutRect.height > backrect.height)
        {
            backrect.height = lastGUILayoutRect.height;
        }
    }


    #endregion

    /// <summary>
    /// The screen z value is the depth along the view, so points behind the camera or closer than
    /// 0.1 are skipped. y is flipped because GUI coordinates start at the top left while screen
    /// coordinates start at the bottom left. For example, a point projected to (200, 100) on a
    /// screen 1080 high, with ofs (-15, -8, 30, 16), gives a box at (185, 972).
    /// </summary>
    public static void Tip3D(Vector3 pos, Rect ofs, string tip)
    {
        Camera camera = Camera.main;
        if (camera == null)
        {
            return;
        }

        var p3 = camera.WorldToScreenPoint(pos);
        if (p3.z < 0.1f) //the the pit behind the camera
            return;

        ofs.x += p3.x;
        ofs.y += Screen.height - p3.y;

        GUI.Box(ofs, tip);
    }

    /// <summary>
    /// Uses a fixed 30 by 16 rectangle offset by half its size, so the numeric tip is centered on
    /// the projected point.
    /// </summary>
    public static void Tip3D(Vector3 pos, int tip)
    {
        Rect ofs = new Rect(-15f, -8f, 30f, 16f);
        Camera camera = Camera.main;
        if (camera == null)
        {
            return;
        }

        var p3 = camera.WorldToScreenPoint(pos);
        if (p3.z < 0.1f) //the the pit behind the camera
        {
            return;
        }

        ofs.x += p3.x;
        ofs.y += Screen.height - p3.y;

        GUI.Box(ofs, tip.ToString());
    }

    #region Helper functions
    /// <summary>
    /// Opens a horizontal group with a 16-pixel left gutter and a vertical group with 6 pixels of
    /// top padding. Only EndIndentBlock closes both groups.
    /// </summary>
    public static void BeginIndentBlock()
    {
        GUILayout.BeginHorizontal();
        GUILayout.Space(16);
        GUILayout.BeginVertical();
        GUILayout.Space(6);
        indented += 16;
    }

    /// <summary>
    /// With bg set, a box is drawn around the inner vertical group, widened 4 pixels on each side
    /// and pulled in 4 pixels at the top and bottom. For example, a last rect of (20, 100, 200, 60)
    /// gives a box at (16, 104, 208, 52).
    /// </summary>
    public static void EndIndentBlock(bool bg = false)
    {
        GUILayout.Space(6);
        GUILayout.EndVertical();

        if (bg)
        {
            Rect r = GUILayoutUtility.GetLastRect();
            r.x -= 4;
            r.width += 8;
            r.y += 4;
            r.height -= 8;
            GUI.Box(r, "");
        }

        GUILayout.Space(6);
        GUILayout.EndHorizontal();
        indented -= 16;
    }

    public static void Label(string label)
    {
        GUILayout.Label(label);
    }

    public static bool Button(string label)
    {
        return GUILayout.Button(label);
    }

    public static void Title(string label)
    {
        // The bold tags only render as bold when the label style has rich text enabled.
        GUILayout.Label("<b>" + label + "</b>");
    }

    public static void Space(int pixel)
    {
        GUILayout.Space(pixel);
    }

    /// <summary>
    /// The label width is fieldWidth minus the current indent, for example 130 - 32 = 98 inside two
    /// nested blocks. A Vector3 is shown with three decimals per axis. Any other value goes through
    /// ToString, so value must not be null.
    /// </summary>
    public static void Field(string label, object value)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label(label, GUILayout.Width(fieldWidth - indented));
        string val = "";
        if (value is Vector3)
        {
            Vector3 v = (Vector3)value;
            val = v.x.ToString("0.000") + ", " + v.y.ToString("0.000") + ", " + v.z.ToString("0.000");
        }
        else
        {
            val = value.ToString();
        }
        GUILayout.Label(val);
        GUILayout.EndHorizontal();
    }
    #endregion


    /// <summary>
    /// Nothing is drawn for id 0. The range is half-open and the pivot is shown as an absolute
    /// position. For example, begin 5, length 10 and pivotOfs 3 show "[5, 15) at 8".
    /// </summary>
    public static void BeltSegField(int id, int begin, int pivotOfs, int length)
    {
        if (id == 0)
        {
            return;
        }

        GUILayout.BeginHorizontal();
        GUILayout.Label("On path " + id + " : [" + begin + ", " + (begin + length) + ")   at " + (begin + pivotOfs), GUILayout.Width(230));
        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Page start for each collection instance, shared by both Array overloads and by Pool for its
    /// pool and recycle arrays. Entries are never removed. Offsets change only by plus or minus one
    /// page and are clamped to 0 or lastPagebase, so they stay multiples of the page size.
    /// </summary>
    private static Dictionary<object, int> arrayOffsets;
    /// <summary>
    /// Draws a count line. When there are more than 20 elements it also draws a prev / range / next
    /// bar. It then shows up to 20 values as 30-pixel buttons in rows of 10. The value buttons only
    /// display values; their clicks are ignored.
    /// </summary>
    public static void Array(string name, Array arr)
    {
        if (arrayOffsets == null)
        {
            arrayOffsets = new Dictionary<object, int>();
        }

        Field(name, arr.Length.ToString() + " element(s)");
        if (!arrayOffsets.ContainsKey(arr))
        {
            arrayOffsets[arr] = 0;
        }

        if (arr.Length == 0)
        {
            return;
        }

        int perpage = 20;

        int itemsCount = arr.Length;
        // Start index of the last page. For example, 45 items give (44 / 20) * 20 = 40, so the
        // last page shows 40 to 44.
        int lastPagebase = ((itemsCount - 1) / perpage) * perpage;
        // dispTop is inclusive. The range label drawn below uses this value, which is computed
        // before the prev or next click in this call is handled.
        int dispTop = arrayOffsets[arr] + perpage - 1;
        if (dispTop >= itemsCount)
        {
            dispTop = itemsCount - 1;
        }

        GUILayout.Space(2f);
        if (itemsCount > perpage)
        {
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("prev", GUILayout.MaxWidth(40f)))
            {
                arrayOffsets[arr] -= perpage;
                if (arrayOffsets[arr] < 0)
                {
                    arrayOffsets[arr] = 0;
                }
            }

            GUILayout.Button(arrayOffsets[arr].ToString() + " - " + dispTop.ToString() + " of " + itemsCount.ToString());

            if (GUILayout.Button("next", GUILayout.MaxWidth(40f)))
            {
                arrayOffsets[arr] += perpage;
                if (arrayOffsets[arr] > lastPagebase)
                {
                    arrayOffsets[arr] = lastPagebase;
                }
            }
            GUILayout.EndHorizontal();
        }

        GUILayout.BeginVertical(GUILayout.Width(309f)); // fill 10 itens per row
        int dispBegin = arrayOffsets[arr];
        // Recomputed because the prev or next buttons above may have moved the offset during this
        // call.
        dispTop = arrayOffsets[arr] + perpage - 1;
        if (dispTop >= itemsCount)
        {
            dispTop = itemsCount - 1;
        }
        // dispBegin is always a multiple of 10, so opening a row when i % 10 is 0 and closing it
        // when i % 10 is 9 or at dispTop keeps the Begin and End calls balanced. For example, a
        // last page of 40 to 44 makes one row that closes at 44.
        for (int i = dispBegin; i <= dispTop; i++)
        {
            if (i % 10 == 0)
            {
                GUILayout.BeginHorizontal(GUILayout.MinWidth(309f));
            }

            GUILayout.Button(arr.GetValue(i).ToString(), GUILayout.MinWidth(30f), GUILayout.MaxWidth(30f));

            if (i % 10 == 9 || i == dispTop)
            {
                GUILayout.EndHorizontal();
            }
        }

        GUILayout.EndVertical();
    }

    /// <summary>
    /// Same paging as the Array overload, using Count and the indexer. Pool uses it to list the
    /// power network and node collections.
    /// </summary>
    public static void Array(string name, System.Collections.IList arr)
    {
        if (arrayOffsets == null)
        {
            arrayOffsets = new Dictionary<object, int>();
        }

        Field(name, arr.Count.ToString() + " element(s)");
        if (!arrayOffsets.ContainsKey(arr))
        {
            arrayOffsets[arr] = 0;
        }

        if (arr.Count == 0)
        {
            return;
        }

        int perpage = 20;

        int itemsCount = arr.Count;
        int lastPagebase = ((itemsCount - 1) / perpage) * perpage;
        int dispTop = arrayOffsets[arr] + perpage - 1;
        if (dispTop >= itemsCount)
        {
            dispTop = itemsCount - 1;
        }

        GUILayout.Space(2f);
        if (itemsCount > perpage)
        {
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("prev", GUILayout.MaxWidth(40f)))
            {
                arrayOffsets[arr] -= perpage;
                if (arrayOffsets[arr] < 0)
                {
                    arrayOffsets[arr] = 0;
                }
            }

            GUILayout.Button(arrayOffsets[arr].ToString() + " - " + dispTop.ToString() + " of " + itemsCount.ToString());

            if (GUILayout.Button("next", GUILayout.MaxWidth(40f)))
            {
                arrayOffsets[arr] += perpage;
                if (arrayOffsets[arr] > lastPagebase)
                {
                    arrayOffsets[arr] = lastPagebase;
                }
            }
            GUILayout.EndHorizontal();
        }

        GUILayout.BeginVertical(GUILayout.Width(309f)); // fill 10 itens per row
        int dispBegin = arrayOffsets[arr];
        dispTop = arrayOffsets[arr] + perpage - 1;
        if (dispTop >= itemsCount)
        {
            dispTop = itemsCount - 1;
        }
        for (int i = dispBegin; i <= dispTop; i++)
        {
            if (i % 10 == 0)
            {
                GUILayout.BeginHorizontal(GUILayout.MinWidth(309f));
            }

            GUILayout.Button(arr[i].ToString(), GUILayout.MinWidth(30f), GUILayout.MaxWidth(30f));

            if (i % 10 == 9 || i == dispTop)
            {
                GUILayout.EndHorizontal();
            }
        }

        GUILayout.EndVertical();
    }

    /// <summary>
    /// Selected slot for each pool, with -1 meaning no selection. It drives the grid highlight and
    /// the details block in Pool.
    /// </summary>
    private static Dictionary<object, int> arrayWatch;
    /// <summary>
    /// Draws a title, the cursor and capacity, a grid of slot indices in pages of 50 shaded by slot
    /// state, and the details of the clicked slot. It then draws the recycle array as a ring
    /// between recycleBegin and recycleEnd. Pool, recycle and nested lists each keep their own page
    /// offset in arrayOffsets.
    /// </summary>
    public static void Pool(string name, Array pool, int poolCapacity, int poolCursor, int[] recycle, int recycleBegin, int recycleEnd)
    {
        if (arrayOffsets == null)
        {
            arrayOffsets = new Dictionary<object, int>();
        }
        if (!arrayOffsets.ContainsKey(pool))
        {
            arrayOffsets[pool] = 0;
        }

        if (arrayWatch == null)
        {
            arrayWatch = new Dictionary<object, int>();
        }
        if (!arrayWatch.ContainsKey(pool))
        {
            arrayWatch[pool] = -1;
        }

        int perpage = 50;

        int itemsCount = pool.Length;
        int lastPagebase = ((itemsCount - 1) / perpage) * perpage;
        int dispTop = arrayOffsets[pool] + perpage - 1;
        if (dispTop >= itemsCount)
        {
            dispTop = itemsCount - 1;
        }

        GUILayout.Label("<b>" + name + "</b>");

        GUILayout.Label("<b>Pool</b>");
        BeginIndentBlock();
        Field("Pool Cursor", poolCursor);
        Field("Pool Capacity", poolCapacity);

        // Returns before MarkColor is called, so there is no color to revert. The indent block
        // opened above is still closed here.
        if (poolCapacity == 0)
        {
            EndIndentBlock();
            return;
        }

        MarkColor();
        // Each cell may dim the alpha, so the starting value is kept to restore it after every
        // button.
        float viewAlpha = alpha;

        GUILayout.Space(2f);
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("prev", GUILayout.MaxWidth(40f)))
        {
            arrayOffsets[pool] -= perpage;
            if (arrayOffsets[pool] < 0)
            {
                arrayOffsets[pool] = 0;
            }
        }

        GUILayout.Button(arrayOffsets[pool].ToString() + " - " + dispTop.ToString() + " of " + itemsCount.ToString());

        if (GUILayout.Button("next", GUILayout.MaxWidth(40f)))
        {
            arrayOffsets[pool] += perpage;
            if (arrayOffsets[pool] > lastPagebase)
            {
                arrayOffsets[pool] = lastPagebase;
            }
        }

        GUILayout.EndHorizontal();

        GUILayout.BeginVertical(GUILayout.Width(309f)); // fill 10 itens per row
        int dispBegin = arrayOffsets[pool];
        dispTop = arrayOffsets[pool] + perpage - 1;
        if (dispTop >= itemsCount)
        {
            dispTop = itemsCount - 1;
        }
        for (int i = dispBegin; i <= dispTop; i++)
        {
            if (i % 10 == 0)
            {
                GUILayout.BeginHorizontal(GUILayout.MinWidth(309f));
            }

            object val = pool.GetValue(i);
            // A slot is active when its component's id equals its index and is positive. A nonzero
            // id at another index marks the slot invalid. An id of 0 sets neither. A Cargo is
            // active when its item is positive.
            bool activeID = false;
            bool invalidID = false;
            if (val != null)
            {
                if (val is Cargo)
                {
                    activeID = ((Cargo)val).item > 0;
                }
                else if (val is EntityData)
                {
                    EntityData entity = (EntityData)val;
                    activeID = entity.id == i && entity.id > 0;
                    invalidID = entity.id != i && entity.id != 0;
                }
                else if (val is BeltComponent)
                {
                    BeltComponent component = (BeltComponent)val;
                    activeID = component.id == i && component.id > 0;
                    invalidID = component.id != i && component.id != 0;
                }
                else if (val is CargoPath)
                {
                    var component = val as CargoPath;
                    activeID = component.id == i && component.id > 0;
                    invalidID = component.id != i && component.id != 0;
                }
                else if (val is PowerNodeComponent)
                {
                    PowerNodeComponent component = (PowerNodeComponent)val;
                    activeID = component.id == i && component.id > 0;
                    invalidID = component.id != i && component.id != 0;
                }
                else if (val is PowerGeneratorComponent)
                {
                    PowerGeneratorComponent component = (PowerGeneratorComponent)val;
                    activeID = component.id == i && component.id > 0;
                    invalidID = component.id != i && component.id != 0;
                }
                else if (val is PowerConsumerComponent)
                {
                    PowerConsumerComponent component = (PowerConsumerComponent)val;
                    activeID = component.id == i && component.id > 0;
                    invalidID = component.id != i && component.id != 0;
                }
                else if (val is PowerAccumulatorComponent)
                {
                    PowerAccumulatorComponent component = (PowerAccumulatorComponent)val;
                    activeID = component.id == i && component.id > 0;
                    invalidID = component.id != i && component.id != 0;
                }
                else if (val is PowerNetwork)
                {
                    PowerNetwork component = val as PowerNetwork;
                    // Unlike the other types, a network with id 0 at index 0 counts as active.
                    activeID = component.id == i && component.id >= 0;
                    invalidID = component.id != i && component.id != 0;
                }
            }
            // Slots at or beyond the cursor are always shown as inactive, whatever they contain.
            if (i >= poolCursor)
            {
                activeID = false;
            }
            if (!activeID)
            {
                alpha = viewAlpha * 0.3f;
            }

            Color oldColor = GUI.color;
            // The watch color replaces the whole color, including any dimmed alpha. The red for an
            // invalid slot is set last, so it overrides the watch highlight.
            if (i == arrayWatch[pool])
            {
                GUI.color = activeID ? Color.yellow : new Color(1f, 1f, 1f, 0.6f);
            }
            if (invalidID)
            {
                GUI.color = Color.red;
            }
            if (GUILayout.Button(i.ToString(), GUILayout.Width(30)))
            {
                // Clicking the selected index clears the selection. Clicking any other index
                // selects it.
                arrayWatch[pool] = arrayWatch[pool] == i ? -1 : i;
            }
            GUI.color = oldColor;
            alpha = viewAlpha;

            if (i % 10 == 9 || i == dispTop)
            {
                GUILayout.EndHorizontal();
            }
        }

        GUILayout.EndVertical();
        EndIndentBlock();

        // A watched index outside the array, for example after the pool shrank, is reset to -1 and
        // no details are shown.
        int watchid = arrayWatch[pool];
        object selected = null;
        if (watchid >= 0 && watchid < pool.Length)
        {
            selected = pool.GetValue(watchid);
        }
        else
        {
            arrayWatch[pool] = -1;
        }

        if (selected != null)
        {
            BeginIndentBlock();
            Title("Selected [" + watchid + "]");
            if (selected is Cargo)
            {
                Cargo selectedCargo = (Cargo)selected;
                Field("Item", selectedCargo.item);
                Field("Position", selectedCargo.position);
                Field("Rotation", selectedCargo.rotation);
            }
            else if (selected is EntityData)
            {
                EntityData selectedEntity = (EntityData)selected;
                Field("ID", selectedEntity.id);
                Field("Proto ID", selectedEntity.protoId);
                Field("Position", selectedEntity.pos);
                Field("Rotation", selectedEntity.rot.eulerAngles);

                Title("Components");
                Field("Belt", selectedEntity.beltId);
            }
            else if (selected is BeltComponent)
            {
                ((BeltComponent)selected).DebugGUI();
            }
            else if (selected is CargoPath)
            {
                (selected as CargoPath).DebugGUI();
            }
            else if (selected is PowerNodeComponent)
            {
                PowerNodeComponent selectedNode = (PowerNodeComponent)selected;
                Field("ID", selectedNode.id);
                Field("Entity Id", selectedNode.entityId);
                Field("Network Id", selectedNode.networkId);

                // Looks up the node's network in the local planet's power system by networkId,
                // then finds the node by id among that network's nodes. The nested Array calls
                // page each list separately because their offsets are keyed by the list instance.
                PowerNetwork network = GameMain.localPlanet.factory.powerSystem.netPool[selectedNode.networkId];
                if (network != null)
                {
                    PowerNetworkStructures.Node node = network.nodes.Find((PowerNetworkStructures.Node iter) => iter.id == selectedNode.id);
                    if (node != null)
                    {
                        Field("Gen Id", node.genId);
                        Field("Acc Id", node.accId);
                        Array("Conns", (System.Collections.IList)node.conns);
                        Array("Consumers", (System.Collections.IList)node.consumers);
                        Field("Flag", node.flag);
                    }
                }
            }
            else if (selected is PowerConsumerComponent)
            {
                PowerConsumerComponent cons = (PowerConsumerComponent)selected;
                Field("ID", cons.id);
                Field("Entity Id", cons.entityId);
                Field("Network Id", cons.networkId);
                Field("Required Energy", cons.requiredEnergy);
            }
            else if (selected is PowerGeneratorComponent)
            {
                PowerGeneratorComponent gen = (PowerGeneratorComponent)selected;
                Field("ID", gen.id);
                Field("Entity Id", gen.entityId);
                Field("Network Id", gen.networkId);
                Field("Generates", gen.genEnergyPerTick);
            }
            else if (selected is PowerAccumulatorComponent)
            {
                PowerAccumulatorComponent acc = (PowerAccumulatorComponent)selected;
                Field("ID", acc.id);
                Field("Entity Id", acc.entityId);
                Field("Network Id", acc.networkId);
                Field("Current Energy", acc.curEnergy);
                Field("Max Energy", acc.maxEnergy);
            }
            else if (selected is PowerNetwork)
            {
                PowerNetwork net = selected as PowerNetwork;
                Field("ID", net.id);
                Array("Nodes", (System.Collections.IList)net.nodes);
                Array("Gens", (System.Collections.IList)net.generators);
                Array("Accs", (System.Collections.IList)net.accumulators);
                Array("Cons", (System.Collections.IList)net.consumers);
                // The power figures are scaled by 60 before display. Accumulated energy above zero
                // goes under one label. Zero or a negative value is negated and goes under the
                // other, so the shown number is never negative.
                Field("保障功率", net.energyCapacity * 60L);
                Field("需求功率", net.energyRequired * 60L);
                Field("实际功率", net.energyServed * 60L);
                if (net.energyAccumulated > 0L)
                {
                    Field("蓄电功率", net.energyAccumulated * 60L);
                }
                else
                {
                    Field("放电功率", (-net.energyAccumulated) * 60L);
                }
                Field("总蓄电", net.energyStored);
                Field("供电率", net.consumerRatio * 100.0);
                Field("用电率", net.generaterRatio * 100.0);
            }
            EndIndentBlock(true);
        }

        GUILayout.Label("<b>Recycle</b>");
        BeginIndentBlock();
        Field("Recycle Begin", recycleBegin);
        Field("Recycle End", recycleEnd);

        // The recycle array keeps its own page offset, separate from the pool's.
        if (!arrayOffsets.ContainsKey(recycle))
        {
            arrayOffsets[recycle] = 0;
        }


        int perpageRecycle = 10;

        int itemsCountRecycle = recycle.Length;
        // Ten per page fills exactly one row. For an empty array, (-1 / 10) * 10 truncates to 0
        // and dispTop becomes -1, so no cells are drawn.
        int lastPagebaseRecycle = ((itemsCountRecycle - 1) / perpageRecycle) * perpageRecycle;
        int dispTopRecycle = arrayOffsets[recycle] + perpageRecycle - 1;
        if (dispTopRecycle >= itemsCountRecycle)
        {
            dispTopRecycle = itemsCountRecycle - 1;
        }

        GUILayout.Space(2f);

        GUILayout.BeginHorizontal();
        if (GUILayout.Button("prev", GUILayout.MaxWidth(40f)))
        {
            arrayOffsets[recycle] -= perpageRecycle;
            if (arrayOffsets[recycle] < 0)
            {
                arrayOffsets[recycle] = 0;
            }
        }

        GUILayout.Button(arrayOffsets[recycle].ToString() + " - " + dispTopRecycle.ToString() + " of " + itemsCountRecycle.ToString());

        if (GUILayout.Button("next", GUILayout.MaxWidth(40f)))
        {
            arrayOffsets[recycle] += perpageRecycle;
            if (arrayOffsets[recycle] > lastPagebaseRecycle)
            {
                arrayOffsets[recycle] = lastPagebaseRecycle;
            }
        }

        GUILayout.EndHorizontal();
        

        GUILayout.BeginVertical(GUILayout.Width(309f)); // fill 10 itens per row
        int dispBeginRecycle = arrayOffsets[recycle];
        dispTopRecycle = arrayOffsets[recycle] + perpageRecycle - 1;
        if (dispTopRecycle >= itemsCountRecycle)
        {
            dispTopRecycle = itemsCountRecycle - 1;
        }
        for (int i = dispBeginRecycle; i <= dispTopRecycle; i++)
        {
            if (i % 10 == 0)
            {
                GUILayout.BeginHorizontal(GUILayout.MinWidth(309f));
            }

            // When recycleEnd fits in the array, entries outside [begin, end) are dimmed.
            // Otherwise the live range wraps around, and only [end - count, begin) is dimmed. For
            // example, count 10, begin 7 and end 13 keep 7 to 9 and 0 to 2 bright and dim 3 to 6.
            if (recycleEnd <= itemsCountRecycle)
            {
                if (i < recycleBegin || i >= recycleEnd)
                {
                    alpha = viewAlpha * 0.3f;
                }
            }

            if (recycleEnd > itemsCountRecycle)
            {
                if (i < recycleBegin && (i) >= recycleEnd - itemsCountRecycle)
                {
                    alpha = viewAlpha * 0.3f;
                }
            }

            GUILayout.Button(recycle[i].ToString(), GUILayout.Width(30));

            alpha = viewAlpha;

            if (i % 10 == 9 || i == dispTopRecycle)
            {
                GUILayout.EndHorizontal();
            }
        }

        GUILayout.EndVertical();
        EndIndentBlock();
        // Restores the color saved by MarkColor before the grid, undoing any tint left by the cell
        // loops.
        RevertColor();
    }



}
