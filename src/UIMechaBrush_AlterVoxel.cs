/*
 * Each frame, raycasts the mouse against the selected bone armor's collider and works out which
 * voxel and which face were hit. From that face it picks a brush shape using precomputed
 * per-neighbourhood order tables, and can flood the selection across the face plane. On mouse
 * release it writes voxels in front of the selection (growing the armor if needed) or, with alt
 * held, erases the selection. It then draws preview meshes built in two scratch armors. oplist,
 * exlist, the cycle slots in brushOrders and the last-hit and ctrl-timing fields carry state
 * between frames, and _OnCreate and _OnInit must run before _OnUpdate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

/// <summary>
/// Voxel add/erase brush for one bone armor of the mecha, driven by the base class's
/// open/update/close lifecycle.
/// </summary>
public class UIMechaBrush_AlterVoxel : UIMechaBrush
{
    /// <summary>
    /// Zero means no target; SetTargetBoneId always updates this id together with the three cached
    /// references below, so they match.
    /// </summary>
    private int targetBoneId;
    /// <summary>
    /// Armor of the selected bone; null whenever targetBoneId is 0.
    /// </summary>
    [NonSerialized]
    public BoneArmor targetBoneArmor;
    /// <summary>
    /// Model of the selected bone; it supplies the collider, the max size (maxBox) and the
    /// transform used for camera and cursor drawing.
    /// </summary>
    [NonSerialized]
    public BoneArmorModel targetBoneModel;
    /// <summary>
    /// Collider taken from targetBoneModel and used for the mouse raycast.
    /// </summary>
    [NonSerialized]
    public MeshCollider meshCollider;
    /// <summary>
    /// Shape actually written this frame; it comes from the order table of brushShapeType and is
    /// forced into 1..62.
    /// </summary>
    [NonSerialized]
    public int brushShape;
    /// <summary>
    /// Style written with each voxel; _OnOpen sets it to 0.
    /// </summary>
    [NonSerialized]
    public int brushStyle;
    /// <summary>
    /// 0 = single voxel; bit 1 and bit 2 each enable one in-plane flood axis, so 3 floods the whole
    /// face plane.
    /// </summary>
    [NonSerialized]
    public int fillDirection;
    /// <summary>
    /// Remembered fill mode, kept in 1..3; it becomes fillDirection only while ctrl is held.
    /// </summary>
    private int memDirection;
    /// <summary>
    /// Scratch armor sized like the target; it holds the selected voxels and their copied in-plane
    /// neighbours for cursorMesh0.
    /// </summary>
    private BoneArmor cursorDummy0;
    /// <summary>
    /// Scratch armor holding the border voxels at the cells that would be written, for cursorMesh1.
    /// </summary>
    private BoneArmor cursorDummy1;
    /// <summary>
    /// Material for the add preview mesh; cursorMat2 replaces it while alt (erase) is held.
    /// </summary>
    public Material cursorMat0;
    /// <summary>
    /// Material for the border mesh built from cursorDummy1.
    /// </summary>
    public Material cursorMat1;
    /// <summary>
    /// Material for the erase preview drawn while alt is held.
    /// </summary>
    public Material cursorMat2;
    private Mesh cursorMesh0;
    private Mesh cursorMesh1;

    /// <summary>
    /// Shape family selector and index into brushOrders; when its row is null, the shape is used
    /// directly.
    /// </summary>
    [NonSerialized]
    public int brushShapeType;
    /// <summary>
    /// Indexed [family][neighbour mask 0..63]. Each inner array holds the family's shapes best
    /// first, plus one extra last slot that stores the current cycle index. Only rows 1, 2, 14, 22,
    /// 30 and 39 are filled.
    /// </summary>
    private int[][][] brushOrders;
    /// <summary>
    /// Scratch list reused while the order tables are built.
    /// </summary>
    private List<ShapeScore> _shape_score;
    /// <summary>
    /// Voxels selected this frame; exlist is the flood frontier still to be expanded.
    /// </summary>
    private List<IntVector3> oplist;
    private List<IntVector3> exlist;
    /// <summary>
    /// Set to minusone when nothing is hit, so the next hit always counts as a cursor move.
    /// </summary>
    private IntVector3 lastCastPos;
    private IntVector3 lastCastNorm;
    /// <summary>
    /// Time of the last ctrl press or ctrl hold. Zero means no double-tap window is open.
    /// </summary>
    private double lastCtrlTime;
    /// <summary>
    /// Shape id paired with its neighbour-match score, used only to sort the order tables.
    /// </summary>
    private struct ShapeScore {
        public int shape;
        public int score;
        public ShapeScore(int _shape, int _score) {
            this.shape = _shape;
            this.score = _score;
        }
        /// <summary>
        /// Sorts by score, highest first, and then by shape id, lowest first. A score gap of 1
        /// gives 100, which is more than any difference of shape ids up to 62, so the score always
        /// decides first. Example: (shape 3, score 8) against (shape 2, score 1) gives 100-800+1 =
        /// -699, so shape 3 sorts first.
        /// </summary>
        public static int Compare(ShapeScore lhs, ShapeScore rhs) {
            return rhs.score*100 - lhs.score*100 + (lhs.shape - rhs.shape);
        }
    }
    /// <summary>
    /// Scores one shape against a six-bit neighbour mask. For each set face bit whose MatchTable
    /// entry for that shape and face has bit value 2, it counts the shape's Attributes equal to
    /// that face index and adds the cube of the count.
    /// </summary>
    private ShapeScore _match_shape_case(int _shape, int _case) {
        int score = 0;
        ulong[,] table = VoxelShape.MatchTable;
        int[] attrs = VoxelShape.Attributes[_shape];
        // Mask bit 1 pairs with face column 0, bit 2 with column 1, and so on up to bit 32 with
        // column 5.
        if ((_case & 1) != 0 && ((table[_shape, 0] & 2) != 0)) {
            int conid = 0;
            for (int i = 0; i < attrs.Length; ++i) {
                if (0 == attrs[i])
                    conid++;
            }
            score += conid * conid * conid;
        }
        if ((_case & 2) != 0 && ((table[_shape, 1] & 2) != 0)) {
            int conid = 0;
            for (int i = 0; i < attrs.Length; ++i) {
                if (1 == attrs[i])
                    conid++;
            }
            score += conid * conid * conid;
        }
        if ((_case & 4) != 0 && ((table[_shape, 2] & 2) != 0)) {
            int conid = 0;
            for (int i = 0; i < attrs.Length; ++i) {
                if (2 == attrs[i])
                    conid++;
            }
            // Only faces 2 and 3 get this bonus: 4 matching attributes score 5³ = 125 instead of
            // 64.
            if (conid >= 4)
                conid++;
            score += conid * conid * conid;
        }
        if ((_case & 8) != 0 && ((table[_shape, 3] & 2) != 0)) {
            int conid = 0;
            for (int i = 0; i < attrs.Length; ++i) {
                if (3 == attrs[i])
                    conid++;
            }
            if (conid >= 4)
                conid++;
            score += conid * conid * conid;
        }
        if ((_case & 16) != 0 && ((table[_shape, 4] & 2) != 0)) {
            int conid = 0;
            for (int i = 0; i < attrs.Length; ++i) {
                if (4 == attrs[i])
                    conid++;
            }
            score += conid * conid * conid;
        }
        if ((_case & 32) != 0 && ((table[_shape, 5] & 2) != 0)) {
            int conid = 0;
            for (int i = 0; i < attrs.Length; ++i) {
                if (5 == attrs[i])
                    conid++;
            }
            score += conid * conid * conid;
        }
        return new ShapeScore(_shape, score);
    }
    /// <summary>
    /// Resets the cycle slot (the last element) of every mask in all six filled families, so each
    /// neighbourhood starts again at its best-scored shape.
    /// </summary>
    private void _clear_shape_turn() {
        for (int i = 0; i < 64; ++i) {
            int[] _turn;
            _turn = brushOrders[1][i];
            _turn[_turn.Length - 1] = 0;
            _turn = brushOrders[2][i];
            _turn[_turn.Length - 1] = 0;
            _turn = brushOrders[14][i];
            _turn[_turn.Length - 1] = 0;
            _turn = brushOrders[22][i];
            _turn[_turn.Length - 1] = 0;
            _turn = brushOrders[30][i];
            _turn[_turn.Length - 1] = 0;
            _turn = brushOrders[39][i];
            _turn[_turn.Length - 1] = 0;
        }
    }

    /// <summary>
    /// Creates the selection and frontier lists; they live as long as the brush object.
    /// </summary>
    protected override void _OnCreate()
    {
        base._OnCreate();
        oplist = new List<IntVector3>();
        exlist = new List<IntVector3>();
    }
    /// <summary>
    /// Drops the lists before the base teardown.
    /// </summary>
    protected override void _OnDestroy()
    {
        oplist = null;
        exlist = null;
        base._OnDestroy();
    }

    /// <summary>
    /// Starts the fill mode at 1, creates the preview meshes and builds the shape order tables on
    /// first use.
    /// </summary>
    protected override bool _OnInit()
    {
        base._OnInit();
        memDirection = 1;

        // These meshes are recreated on every init and destroyed in _OnFree, so init and free must
        // stay paired.
        cursorMesh0 = new Mesh();
        cursorMesh1 = new Mesh();

        // The tables depend only on VoxelShape data, so they are built once per instance and kept
        // across later inits.
        if(brushOrders == null)
        {
            _shape_score = new List<ShapeScore>(32);
            brushOrders = new int[64][][];

            {
                // Family 1 contains only shape 1, so each mask gets one entry plus its cycle slot.
                brushOrders[1] = new int[64][];
                for (int i = 0; i < 64; ++i)
                {
                    brushOrders[1][i] = new int[2];
                    var _order = brushOrders[1][i];
                    // For every mask i in 0..63, the family's shapes are scored against i and
                    // sorted, and their ids are copied in order. The cycle slot starts at 0
                    // because new arrays are zeroed.
                    _shape_score.Clear();
                    for (int j = 1; j <= 1; ++j)
                        _shape_score.Add(this._match_shape_case(j, i));
                    _shape_score.Sort(ShapeScore.Compare);
                    for (int j = 0; j < _shape_score.Count; ++j)
                        _order[j] = _shape_score[j].shape;
                }
                // Family 2 covers shapes 2..13: 12 entries plus a slot gives 13.
                brushOrders[2] = new int[64][];
                for (int i = 0; i < 64; ++i)
                {
                    brushOrders[2][i] = new int[13];
                    var _order = brushOrders[2][i];
                    _shape_score.Clear();
                    for (int j = 2; j <= 13; ++j)
                        _shape_score.Add(_match_shape_case(j, i));
                    _shape_score.Sort(ShapeScore.Compare);
                    for (int j = 0; j < _shape_score.Count; ++j)
                        _order[j] = _shape_score[j].shape;
                }
                // Shapes 14..21: 8 entries plus a slot.
                brushOrders[14] = new int[64][];
                for (int i = 0; i < 64; ++i)
                {
                    brushOrders[14][i] = new int[9];
                    var _order = brushOrders[14][i];
                    _shape_score.Clear();
                    for (int j = 14; j <= 21; ++j)
                        _shape_score.Add(_match_shape_case(j, i));
                    _shape_score.Sort(ShapeScore.Compare);
                    for (int j = 0; j < _shape_score.Count; ++j)
                        _order[j] = _shape_score[j].shape;
                }
                // Shapes 22..29: 8 entries plus a slot.
                brushOrders[22] = new int[64][];
                for (int i = 0; i < 64; ++i)
                {
                    brushOrders[22][i] = new int[9];
                    var _order = brushOrders[22][i];
                    _shape_score.Clear();
                    for (int j = 22; j <= 29; ++j)
                        _shape_score.Add(_match_shape_case(j, i));
                    _shape_score.Sort(ShapeScore.Compare);
                    for (int j = 0; j < _shape_score.Count; ++j)
                        _order[j] = _shape_score[j].shape;
                }
                // Shapes 30..38: 9 entries plus a slot.
                brushOrders[30] = new int[64][];
                for (int i = 0; i < 64; ++i)
                {
                    brushOrders[30][i] = new int[10];
                    var _order = brushOrders[30][i];
                    _shape_score.Clear();
                    for (int j = 30; j <= 38; ++j)
                        _shape_score.Add(_match_shape_case(j, i));
                    _shape_score.Sort(ShapeScore.Compare);
                    for (int j = 0; j < _shape_score.Count; ++j)
                        _order[j] = _shape_score[j].shape;
                }
                // Shapes 39..62: 24 entries plus a slot.
                brushOrders[39] = new int[64][];
                for (int i = 0; i < 64; ++i)
                {
                    brushOrders[39][i] = new int[25];
                    var _order = brushOrders[39][i];
                    _shape_score.Clear();
                    for (int j = 39; j <= 62; ++j)
                        _shape_score.Add(_match_shape_case(j, i));
                    _shape_score.Sort(ShapeScore.Compare);
                    for (int j = 0; j < _shape_score.Count; ++j)
                        _order[j] = _shape_score[j].shape;
                }
            }
        }
        return true;
    }
    /// <summary>
    /// Releases the preview meshes created in _OnInit.
    /// </summary>
    protected override void _OnFree()
    {
        UnityEngine.GameObject.Destroy(cursorMesh0);
        UnityEngine.GameObject.Destroy(cursorMesh1);
        cursorMesh0 = null;
        cursorMesh1 = null;

        base._OnFree();
    }

    /// <summary>
    /// Caches armor, model and collider for a bone id. An id of 0 or less, or a bone without armor,
    /// clears the target instead.
    /// </summary>
    public void SetTargetBoneId(int _boneId)
    {
        if (_boneId > 0 && mechaArmor.boneArmors[_boneId] != null)
        {
            targetBoneId = _boneId;
            targetBoneArmor = mechaArmor.boneArmors[targetBoneId];
            targetBoneModel = boneModels[targetBoneId];
            meshCollider = targetBoneModel.meshCollider;
        }
        else
        {
            targetBoneId = 0;
            targetBoneArmor = null;
            targetBoneModel = null;
            meshCollider = null;
        }
    }
    /// <summary>
    /// Keeps the two scratch armors the same size as the target and empty before each frame's
    /// preview. An id of 0 releases them. A positive id requires targetBoneArmor to be set.
    /// </summary>
    public void SyncCursorDummy(int _boneId)
    {
        if (_boneId > 0)
        {
            // Both dummies are created together, so checking one is enough.
            if (cursorDummy0 == null)
            {
                cursorDummy0 = new BoneArmor(_boneId);
                cursorDummy1 = new BoneArmor(_boneId);
            }
            // Only cursorDummy0 is compared because both dummies are always resized together.
            if (targetBoneArmor.size_x != cursorDummy0.size_x ||
                targetBoneArmor.size_y != cursorDummy0.size_y ||
                targetBoneArmor.size_z != cursorDummy0.size_z)
            {
                cursorDummy0.SetSize(targetBoneArmor.size_x, targetBoneArmor.size_y, targetBoneArmor.size_z, targetBoneArmor.voxelSize);
                cursorDummy1.SetSize(targetBoneArmor.size_x, targetBoneArmor.size_y, targetBoneArmor.size_z, targetBoneArmor.voxelSize);
            }
            else
            {
                cursorDummy0.Clear();
                cursorDummy1.Clear();
            }
        }
        else
        {
            // Detaches filters before Reset so the released dummies keep no reference to the
            // target's filters.
            if (cursorDummy0 != null)
            {
                cursorDummy0.filters = null;
                cursorDummy1.filters = null;

                cursorDummy0.Reset();
                cursorDummy1.Reset();

                cursorDummy0 = null;
                cursorDummy1 = null;
            }
        }
    }
#region interface
    /// <summary>
    /// Starts in family 1 with style 0 and no flood, then frames the selected bone with the editor
    /// camera.
    /// </summary>
    protected override void _OnOpen()
    {
        base._OnOpen();
        brushShapeType = 1;
        brushShape = this.brushShapeType;
        brushStyle = 0;
        fillDirection = 0;

        SetTargetBoneId(selection.boneId);
        if (targetBoneModel != null)
        {
            Vector3 targetWanted = targetBoneModel.meshObject.transform.position;
            // Keeps the camera target at least 0.1 high.
            if (targetWanted.y < 0.1f)
                targetWanted.y = 0.1f;
            editorCameraController.targetWanted = targetWanted;
            // Example: maxBox length 50 and voxelSize 20 give 50 × 20 × 0.0012 = 1.2.
            float distWanted = targetBoneModel.maxBox.magnitude * (targetBoneModel.voxelSize * 0.0012f);
            // Only moves the camera closer; a camera already nearer is left alone.
            if (editorCameraController.dist > distWanted)
                editorCameraController.distWanted = distWanted;
        }

        // Specular is turned off while this brush is open and turned back on in _OnClose.
        mechaEditor.SetShaderSpecularEnable(false);
    }
    /// <summary>
    /// Clears the target, the dummies and all per-session state, then recalculates the DIY property
    /// from the edited armor.
    /// </summary>
    protected override void _OnClose()
    {
        base._OnClose();
        SetTargetBoneId(0);
        SyncCursorDummy(0);
        this.oplist.Clear();
        this.exlist.Clear();
        this.lastCastPos = IntVector3.minusone;
        this.lastCastNorm = IntVector3.zero;
        // Resets the shape cycle so the next session starts from the best-scored shapes.
        this._clear_shape_turn();
        this.lastCtrlTime = 0;

        mechaEditor.CalcDIYProperty();

        mechaEditor.SetShaderSpecularEnable(true);
    }
    /// <summary>
    /// Per-frame pipeline: pick, choose shape, flood-select, apply on release, draw the preview,
    /// and last of all destroy an emptied armor.
    /// </summary>
    protected override void _OnUpdate()
    {
        base._OnUpdate();

        // Re-syncs with the selection every frame, so a changed or removed bone is picked up at
        // once.
        SetTargetBoneId(selection.boneId);
        if (targetBoneId == 0)
        {
            return;
        }

        bool destroy = false;

        RaycastHit hit = new RaycastHit();
        bool bHited = false;
        Vector3 hitUV = Vector3.zero;
        IntVector3 pickVoxel = IntVector3.zero;
        IntVector3 pickNormal = IntVector3.zero;

        // No raycast while the pointer is over GUI, so the result is treated as a miss.
        if(input.usingGUI == false)
        {
            if (meshCollider.Raycast(input.mouseRay, out hit, 100f))
            {
                Vector2 meshCoord;
                Vector2 faceCoord;
                // The mesh texcoords encode voxel space: uv gives x and y, and uv2.x gives z.
                meshCoord = hit.GetInversableTexcoord();
                faceCoord = hit.GetInversableTexcoord2();
                hitUV.x = meshCoord.x;
                hitUV.y = meshCoord.y;
                hitUV.z = faceCoord.x;
                // the location of voxel 
                pickVoxel.x = (int)hitUV.x;
                pickVoxel.y = (int)hitUV.y;
                pickVoxel.z = (int)hitUV.z;
                // the normal of hitting surface
                Vector3 hitNormal = hitUV - (Vector3)pickVoxel;
                hitNormal = hitNormal - new Vector3(0.5f, 0.5f, 0.5f);
                Vector3 absHitNormal = hitNormal;
                if (absHitNormal.x < 0) absHitNormal.x = -absHitNormal.x;
                if (absHitNormal.y < 0) absHitNormal.y = -absHitNormal.y;
                if (absHitNormal.z < 0) absHitNormal.z = -absHitNormal.z;
                // The axis with the largest offset becomes the face normal, signed by its offset.
                // In the example above this gives (+1,0,0).
                if (absHitNormal.x > absHitNormal.y && absHitNormal.x >= absHitNormal.z)
                    pickNormal.x = (hitNormal.x > 0) ? +1 : -1;
                if (absHitNormal.y >= absHitNormal.x && absHitNormal.y >= absHitNormal.z)
                    pickNormal.y = (hitNormal.y > 0) ? +1 : -1;
                if (absHitNormal.z >= absHitNormal.x && absHitNormal.z > absHitNormal.y)
                    pickNormal.z = (hitNormal.z > 0) ? +1 : -1;
        
                // A hit counts only with a non-zero normal and a picked voxel inside the armor's
                // current size.
                if (pickNormal.sqrMagnitude > 0.25f &&
                    pickVoxel.x >= 0 && pickVoxel.x < targetBoneArmor.size_x &&
                    pickVoxel.y >= 0 && pickVoxel.y < targetBoneArmor.size_y &&
                    pickVoxel.z >= 0 && pickVoxel.z < targetBoneArmor.size_z
                    )
                {
                    bHited = true;
                }
            }
        }
        // On a miss, the selection is emptied (so nothing is previewed) and the cast state is
        // reset.
        if(bHited == false)
        {
            this.oplist.Clear();
            this.exlist.Clear();
            this.lastCastPos = IntVector3.minusone;
            this.lastCastNorm = IntVector3.zero;
        }

        if (bHited)
        {
            {
                // A second ctrl press within 0.6 s of the last press or hold steps the mode
                // 1→2→3→1.
                if (input.ctrlDown)
                {
                    if (GlobalObject.timeSinceStart - lastCtrlTime < 0.6)
                    {
                        memDirection = (memDirection % 3) + 1;
                    }
                    lastCtrlTime = GlobalObject.timeSinceStart;
                }
                // Folds any value back into 1..3 (a 0 becomes 3).
                memDirection = ((memDirection % 3) == 0) ? 3 : (memDirection % 3);
                if (input.ctrl)
                {
                    fillDirection = memDirection;
                    // While ctrl is held the window is kept open, but only if it was not closed by
                    // a cursor move.
                    if (lastCtrlTime > 0)
                    {
                        lastCtrlTime = GlobalObject.timeSinceStart;
                    }
                }
                else
                {
                    fillDirection = 0;
                }
            }
            // allowX and allowY are the two in-plane flood axes picked by the fill mode. They map
            // to world axes below according to the hit face.
            bool allowX = ((fillDirection & 1) == 1);
            bool allowY = ((fillDirection & 2) == 2);
            int size_x = targetBoneArmor.size_x;
            int size_y = targetBoneArmor.size_y;
            int size_z = targetBoneArmor.size_z;
            int max_x = targetBoneModel.maxBox.x;
            int max_y = targetBoneModel.maxBox.y;
            int max_z = targetBoneModel.maxBox.z;

            // Moving to another voxel or face closes the double-tap window, so double-taps count
            // only on the same face.
            if(this.lastCastPos != pickVoxel || this.lastCastNorm != pickNormal)
            {
                this.lastCtrlTime = 0;
            }
            this.lastCastPos = pickVoxel;
            this.lastCastNorm = pickNormal;

            // Empty cell in front of the hit face. It can be one step outside the grid, and that
            // is where the brush writes.
            IntVector3 writeVoxelCoord = pickVoxel + pickNormal;

            // shape turning
            IntVector3 pickVoxelCoord = pickVoxel;
            // Only voxels of the picked voxel's shape take part in the flood below.
            byte targetShape = targetBoneArmor[pickVoxelCoord.x, pickVoxelCoord.y, pickVoxelCoord.z].shape;
            if (this.brushOrders[this.brushShapeType] != null)
            {
                // Reads the shapes of the six neighbours of the cell to be written.
                int cube_px = targetBoneArmor.GetVoxelShapeSafe(writeVoxelCoord + new IntVector3(1, 0, 0));
                int cube_nx = targetBoneArmor.GetVoxelShapeSafe(writeVoxelCoord + new IntVector3(-1, 0, 0));
                int cube_py = targetBoneArmor.GetVoxelShapeSafe(writeVoxelCoord + new IntVector3(0, 1, 0));
                int cube_ny = targetBoneArmor.GetVoxelShapeSafe(writeVoxelCoord + new IntVector3(0, -1, 0));
                int cube_pz = targetBoneArmor.GetVoxelShapeSafe(writeVoxelCoord + new IntVector3(0, 0, 1));
                int cube_nz = targetBoneArmor.GetVoxelShapeSafe(writeVoxelCoord + new IntVector3(0, 0, -1));
                int casecube = 0;
                ulong[,] table = VoxelShape.MatchTable;
                // Each bit is set when the neighbour's shape is allowed by shape 1's MatchTable
                // mask for that face. This six-bit mask selects the order list.
                if ((table[1, 0] & (1UL << cube_px)) > 0) casecube |= 1;
                if ((table[1, 1] & (1UL << cube_nx)) > 0) casecube |= 2;
                if ((table[1, 2] & (1UL << cube_py)) > 0) casecube |= 4;
                if ((table[1, 3] & (1UL << cube_ny)) > 0) casecube |= 8;
                if ((table[1, 4] & (1UL << cube_pz)) > 0) casecube |= 16;
                if ((table[1, 5] & (1UL << cube_nz)) > 0) casecube |= 32;
                // Every mask has its own list and cycle slot, so a chosen shape is remembered per
                // neighbourhood until _OnClose.
                int[] orders = this.brushOrders[this.brushShapeType][casecube];
                if (input.alt == false)
                {
                    if (input.tab)
                    {
                        // Tab steps forward through the list, wrapping to 0. Example: family 14
                        // has 8 entries, so after index 7 comes 0.
                        orders[orders.Length - 1]++;
                        if (orders[orders.Length - 1] >= orders.Length - 1)
                            orders[orders.Length - 1] = 0;
                    }
                    if (!input.inputing && Input.GetKeyDown(KeyCode.R))
                    {
                        // R steps back, wrapping to the last entry, which is at Length - 2.
                        orders[orders.Length - 1]--;
                        if (orders[orders.Length - 1] < 0)
                            orders[orders.Length - 1] = orders.Length - 2;
                    }
                    if (!input.inputing && Input.GetKeyDown(KeyCode.T))
                    {
                        orders[orders.Length - 1] = 0;
                    }
                }
                int caseindex = orders[orders.Length - 1];
                this.brushShape = orders[caseindex];
            }
            else
            {
                // Families without a table use brushShapeType itself as the shape.
                this.brushShape = this.brushShapeType;
            }

            // Any shape outside 1..62 falls back to shape 1.
            if (this.brushShape <= 0 || this.brushShape > 62)
            {
                this.brushShape = 1;
            }

            oplist.Clear();
            exlist.Clear();
            // The flood always starts from the picked voxel. With no face axes enabled, it alone
            // is selected.
            exlist.Add(pickVoxel);

            bool facePX = false;
            bool facePY = false;
            bool facePZ = false;
            // The flood axes are the two axes lying in the hit face's plane.
            if (pickNormal.x != 0)
            {
                facePZ = allowY;
                facePY = allowX;
            }
            else if (pickNormal.y != 0)
            {
                facePX = allowX;
                facePZ = allowY;
            }
            else if (pickNormal.z != 0)
            {
                facePX = allowX;
                facePY = allowY;
            }
            int whileCounter = 0;
            IntVector3 NORM = pickNormal;

            // Breadth-first rounds: the whole frontier moves into oplist and its qualifying
            // neighbours become the next frontier.
            do
            {
                oplist.AddRange(exlist);
                int count = exlist.Count;
                for (int i = 0; i < count; ++i)
                {
                    IntVector3 iter = exlist[i];

                    if (facePX)
                    {
                        IntVector3 decvec = iter; decvec.x--;
                        IntVector3 incvec = iter; incvec.x++;
                        // A neighbour joins if it holds the target shape, the cell in front of it
                        // along the normal is empty, and it is not already collected.
                        if (targetBoneArmor.HasVoxel(decvec, targetShape) &&
                            targetBoneArmor.HasVoxel(decvec + NORM) == false &&
                            oplist.Contains(decvec) == false &&
                            exlist.Contains(decvec) == false)
                            exlist.Add(decvec);
                        if (targetBoneArmor.HasVoxel(incvec, targetShape) &&
                            targetBoneArmor.HasVoxel(incvec + NORM) == false &&
                            oplist.Contains(incvec) == false &&
                            exlist.Contains(incvec) == false)
                            exlist.Add(incvec);
                    }
                    if (facePY)
                    {
                        IntVector3 decvec = iter; decvec.y--;
                        IntVector3 incvec = iter; incvec.y++;
                        if (targetBoneArmor.HasVoxel(decvec, targetShape) &&
                            targetBoneArmor.HasVoxel(decvec + NORM) == false &&
                            oplist.Contains(decvec) == false &&
                            exlist.Contains(decvec) == false)
                            exlist.Add(decvec);
                        if (targetBoneArmor.HasVoxel(incvec, targetShape) &&
                            targetBoneArmor.HasVoxel(incvec + NORM) == false &&
                            oplist.Contains(incvec) == false &&
                            exlist.Contains(incvec) == false)
                            exlist.Add(incvec);
                    }
                    if (facePZ)
                    {
                        IntVector3 decvec = iter; decvec.z--;
                        IntVector3 incvec = iter; incvec.z++;
                        if (targetBoneArmor.HasVoxel(decvec, targetShape) &&
                            targetBoneArmor.HasVoxel(decvec + NORM) == false &&
                            oplist.Contains(decvec) == false &&
                            exlist.Contains(decvec) == false)
                            exlist.Add(decvec);
                        if (targetBoneArmor.HasVoxel(incvec, targetShape) &&
                            targetBoneArmor.HasVoxel(incvec + NORM) == false &&
                            oplist.Contains(incvec) == false &&
                            exlist.Contains(incvec) == false)
                            exlist.Add(incvec);
                    }
                }
                // Removes only the entries that were expanded, leaving the new ones for the next
                // round.
                exlist.RemoveRange(0, count);
                ++whileCounter;
                // Stops after 1000 rounds.
                if (whileCounter > 1000)
                {
                    Assert.CannotBeReached();
                    break;
                }
            } while (exlist.Count > 0);

            // Left release without alt writes the brush shape in front of each selected voxel.
            if(input.leftUp && input.alt == false)
            {
                UIMechaEditorColorPicker.CloseCurrent();

                int shrink_x = 0;
                int extend_x = 0;
                int shrink_y = 0;
                int extend_y = 0;
                int shrink_z = 0;
                int extend_z = 0;

                // The amount the grid must grow is taken from the picked write cell only. Example:
                // x = -1 gives shrink_x 1; with size_x 8, x = 8 gives extend_x 1.
                if (writeVoxelCoord.x < 0) shrink_x = (-writeVoxelCoord.x);
                if (writeVoxelCoord.x >= size_x) extend_x = (writeVoxelCoord.x) - size_x + 1;
                if (writeVoxelCoord.y < 0) shrink_y = (-writeVoxelCoord.y);
                if (writeVoxelCoord.y >= size_y) extend_y = (writeVoxelCoord.y) - size_y + 1;
                if (writeVoxelCoord.z < 0) shrink_z = (-writeVoxelCoord.z);
                if (writeVoxelCoord.z >= size_z) extend_z = (writeVoxelCoord.z) - size_z + 1;

                // apply max
                bool over_x = size_x + shrink_x + extend_x > max_x;
                bool over_y = size_y + shrink_y + extend_y > max_y;
                bool over_z = size_z + shrink_z + extend_z > max_z;
                // The positive side gets room first, and the negative side gets what is left up to
                // maxBox. Example: size 11, max 11, write at 11 leaves extend 0, so that write is
                // skipped.
                if(over_x)
                {
                    extend_x = Math.Min(extend_x, max_x - size_x);
                    shrink_x = Math.Min(shrink_x, max_x - size_x - extend_x);
                }
                if (over_y)
                {
                    extend_y = Math.Min(extend_y, max_y - size_y);
                    shrink_y = Math.Min(shrink_y, max_y - size_y - extend_y);
                }
                if (over_z)
                {
                    extend_z = Math.Min(extend_z, max_z - size_z);
                    shrink_z = Math.Min(shrink_z, max_z - size_z - extend_z);
                }

                // Expand and all writes sit between BeginWriteVoxel and EndWriteVoxel.
                targetBoneArmor.BeginWriteVoxel();
                targetBoneArmor.Expand(shrink_x, extend_x, shrink_y, extend_y, shrink_z, extend_z);
                // Sizes are read again because Expand may have grown the grid.
                size_x = targetBoneArmor.size_x;
                size_y = targetBoneArmor.size_y;
                size_z = targetBoneArmor.size_z;
                for (int i = 0; i < oplist.Count; ++i)
                {
                    writeVoxelCoord = oplist[i] + NORM;
                    // Growing on the negative side moves the origin, so old coordinates are
                    // shifted by the shrink amounts.
                    writeVoxelCoord.x += shrink_x;
                    writeVoxelCoord.y += shrink_y;
                    writeVoxelCoord.z += shrink_z;
                    // Cells still outside the grid (for example, beyond maxBox) are skipped.
                    if (writeVoxelCoord.x < 0 || writeVoxelCoord.x >= size_x ||
                        writeVoxelCoord.y < 0 || writeVoxelCoord.y >= size_y ||
                        writeVoxelCoord.z < 0 || writeVoxelCoord.z >= size_z)
                        continue;
                    targetBoneArmor[writeVoxelCoord.x, writeVoxelCoord.y, writeVoxelCoord.z] = new Voxel(brushShape, brushStyle);
                }
                targetBoneArmor.EndWriteVoxel();
            }
            else if(input.leftUp || input.rightUp)
            {
                // With alt, either button release erases the selected voxels themselves.
                if(input.alt)
                {
                    UIMechaEditorColorPicker.CloseCurrent();

                    targetBoneArmor.BeginWriteVoxel();
                    for (int i = 0; i < oplist.Count; ++i)
                    {
                        pickVoxelCoord = oplist[i];
                        targetBoneArmor[pickVoxelCoord.x, pickVoxelCoord.y, pickVoxelCoord.z] = (Voxel)0;
                    }
                    // The grid is shrunk to its remaining voxels. A false result means the armor
                    // is now empty.
                    bool hasVoxel = targetBoneArmor.ShrinkToBounds();
                    targetBoneArmor.EndWriteVoxel();

                    if (!hasVoxel)
                        destroy = true;
                }
            }

        }
        // The preview is rebuilt from oplist every frame. After a miss the list is empty, so empty
        // meshes are drawn.
        this.SyncCursorDummy(targetBoneId);
        for (int i = 0; i < oplist.Count; ++i)
        {
            // Each selected voxel is marked as shape 1, style 0 in the highlight dummy.
            this.cursorDummy0.WriteVoxelSafe(oplist[i], 1, 0);
            // Outside erase mode, the eight in-plane neighbours are copied from the target into
            // the highlight, and the would-be written cells are outlined.
            if (input.alt == false)
            {
                // make shape more larger
                if (pickNormal.x != 0)
                {
                    this.cursorDummy0.WriteVoxelSafe(oplist[i] + new IntVector3(0, 1,  0), this.targetBoneArmor);
                    this.cursorDummy0.WriteVoxelSafe(oplist[i] + new IntVector3(0, 1,  1), this.targetBoneArmor);
                    this.cursorDummy0.WriteVoxelSafe(oplist[i] + new IntVector3(0, 0,  1), this.targetBoneArmor);
                    this.cursorDummy0.WriteVoxelSafe(oplist[i] + new IntVector3(0, -1, 1), this.targetBoneArmor);
                    this.cursorDummy0.WriteVoxelSafe(oplist[i] + new IntVector3(0, -1, 0), this.targetBoneArmor);
                    this.cursorDummy0.WriteVoxelSafe(oplist[i] + new IntVector3(0, -1, -1), this.targetBoneArmor);
                    this.cursorDummy0.WriteVoxelSafe(oplist[i] + new IntVector3(0, 0, -1), this.targetBoneArmor);
                    this.cursorDummy0.WriteVoxelSafe(oplist[i] + new IntVector3(0, 1, -1), this.targetBoneArmor);
                }
                else if (pickNormal.y != 0)
                {
                    this.cursorDummy0.WriteVoxelSafe(oplist[i] + new IntVector3(1, 0,  0), this.targetBoneArmor);
                    this.cursorDummy0.WriteVoxelSafe(oplist[i] + new IntVector3(1, 0,  1), this.targetBoneArmor);
                    this.cursorDummy0.WriteVoxelSafe(oplist[i] + new IntVector3(0, 0,  1), this.targetBoneArmor);
                    this.cursorDummy0.WriteVoxelSafe(oplist[i] + new IntVector3(-1, 0, 1), this.targetBoneArmor);
                    this.cursorDummy0.WriteVoxelSafe(oplist[i] + new IntVector3(-1, 0, 0), this.targetBoneArmor);
                    this.cursorDummy0.WriteVoxelSafe(oplist[i] + new IntVector3(-1, 0, -1), this.targetBoneArmor);
                    this.cursorDummy0.WriteVoxelSafe(oplist[i] + new IntVector3(0, 0, -1), this.targetBoneArmor);
                    this.cursorDummy0.WriteVoxelSafe(oplist[i] + new IntVector3(1, 0, -1), this.targetBoneArmor);
                }
                else if (pickNormal.z != 0)
                {
                    this.cursorDummy0.WriteVoxelSafe(oplist[i] + new IntVector3( 1, 0, 0), this.targetBoneArmor);
                    this.cursorDummy0.WriteVoxelSafe(oplist[i] + new IntVector3( 1, 1, 0), this.targetBoneArmor);
                    this.cursorDummy0.WriteVoxelSafe(oplist[i] + new IntVector3( 0, 1, 0), this.targetBoneArmor);
                    this.cursorDummy0.WriteVoxelSafe(oplist[i] + new IntVector3(-1, 1, 0), this.targetBoneArmor);
                    this.cursorDummy0.WriteVoxelSafe(oplist[i] + new IntVector3(-1, 0, 0), this.targetBoneArmor);
                    this.cursorDummy0.WriteVoxelSafe(oplist[i] + new IntVector3(-1,-1, 0), this.targetBoneArmor);
                    this.cursorDummy0.WriteVoxelSafe(oplist[i] + new IntVector3( 0,-1, 0), this.targetBoneArmor);
                    this.cursorDummy0.WriteVoxelSafe(oplist[i] + new IntVector3( 1,-1, 0), this.targetBoneArmor);
                }
                // Border cell at the write position, shown with the brush's shape and style.
                this.cursorDummy1.WriteVoxelBorderSafe(oplist[i] + pickNormal, (byte)brushShape, (byte)brushStyle);
            }
        }
        // The target's filters are borrowed only while the meshes are built, then detached again.
        this.cursorDummy0.filters = this.targetBoneArmor.filters;
        this.cursorDummy1.filters = this.targetBoneArmor.filters;
        this.cursorDummy0.ComputeCursorMesh(cursorMesh0);
        this.cursorDummy1.ComputeBorderMesh(cursorMesh1);
        this.cursorDummy0.filters = null;
        this.cursorDummy1.filters = null;

        // Both meshes use the bone mesh's transform and layer 26. The erase material is used while
        // alt is held.
        Graphics.DrawMesh(this.cursorMesh0, targetBoneModel.meshObject.transform.localToWorldMatrix, input.alt ? this.cursorMat2 : this.cursorMat0, 26);
        Graphics.DrawMesh(this.cursorMesh1, targetBoneModel.meshObject.transform.localToWorldMatrix, this.cursorMat1, 26);

        // Destroying the bone armor is done last, after the preview. Clearing the selection and
        // the brush mode then ends this brush.
        if (destroy)
        {
            mechaArmorModel.DestoryBoneArmor(targetBoneId);
            this.selection.boneId = 0;
            mechaEditor.brushMode = UIMechaEditor.EBrushMode.None;
        }
    }
#endregion
}
