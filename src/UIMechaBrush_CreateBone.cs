/*
 * A brush for adding armour to bones. On each update it shows a gizmo over every bone without
 * armour that the mouse ray approaches from above, picks the nearest gizmo hit, and on confirm has
 * the armour model create armour on that bone. Opening moves the camera to a preset view and caps
 * how far it can zoom out; closing destroys all gizmos and restores that cap. Cancel, escape or
 * any new part or bone selection return the editor to no brush.
 */
using UnityEngine;

public class UIMechaBrush_CreateBone : UIMechaBrush {
    public UIMechaCreateBoneGizmo gizmoPrefab;

    private UIMechaCreateBoneGizmo[] boneGizmos;

    /// <summary>
    /// The camera's own maxDist, saved at init so that _OnClose can restore it after _OnOpen lowers
    /// it.
    /// </summary>
    private float maxCameraDist = 30f;

    protected override void _OnCreate() {
        base._OnCreate();
    }

    protected override void _OnDestroy() {
        base._OnDestroy();
    }

    protected override bool _OnInit() {
        base._OnInit();
        boneGizmos = new UIMechaCreateBoneGizmo[base.boneModels.Length];
        maxCameraDist = base.editorCameraController.maxDist;
        return true;
    }

    protected override void _OnFree() {
        boneGizmos = null;
        base._OnFree();
    }

    protected override void _OnRegEvent() {
    }

    protected override void _OnUnregEvent() {
    }

    protected override void _OnOpen() {
        base._OnOpen();
        base.selection.ClearSelection();
        base.editorCameraController.targetWanted = base.editorCameraController.startTarget;
        // Rewrapping the live yaw into -180..180 makes the ease toward 0 take the short way round.
        base.editorCameraController.yaw = Mathf.Repeat(base.editorCameraController.yaw + 180f, 360f) - 180f;
        base.editorCameraController.yawWanted = 0f;
        base.editorCameraController.pitchWanted = base.editorCameraController.startPitch;
        // The camera eases to one unit closer than the start distance and cannot zoom out past the
        // start distance, so a start of 4.5 gives 3.5 with a cap of 4.5.
        base.editorCameraController.distWanted = base.editorCameraController.startDist - 1f;
        base.editorCameraController.maxDist = base.editorCameraController.startDist;
        base.selection.onArmorSelectionChange += OnSelectedArmorChange;
        mechaEditor.SetTitle("创建新装甲", true);
    }

    protected override void _OnClose() {
        base.selection.onArmorSelectionChange -= OnSelectedArmorChange;
        for (int i = 0; i < boneGizmos.Length; i++) {
            if (boneGizmos[i] != null) {
                Object.Destroy(boneGizmos[i].gameObject);
                boneGizmos[i] = null;
            }
        }
        // Undoes the one-unit pull-in, never going closer than the start distance.
        base.editorCameraController.distWanted = Mathf.Max(base.editorCameraController.startDist, base.editorCameraController.distWanted + 1f);
        base.editorCameraController.maxDist = maxCameraDist;
        base._OnClose();
        mechaEditor.SetTitle("", true);
    }

    protected override void _OnUpdate() {
        base._OnUpdate();
        Ray ray = editorCamera.ScreenPointToRay(Input.mousePosition);
        // Index 0 means no pick, the same way the selection ids treat 0 as none.
        int idx = 0;
        float num = 9999f;
        for (int i = 0; i < boneModels.Length; i++) {
            if (!(boneModels[i] != null)) {
                continue;
            }
            if (!boneModels[i].hasArmorObject && UIMechaCreateBoneGizmo.RaySwept(boneModels[i].transform, ray)) {
                SetBoneGizmoActive(i, active: true);
                if (!base.input.onGui) {
                    // Raycast returns 0 on a miss, so only positive hits compete and the smallest
                    // wins; over the GUI the gizmos stay shown but none is picked.
                    float num2 = boneGizmos[i].Raycast(ray);
                    if (num2 > 0f && num2 < num) {
                        num = num2;
                        idx = i;
                    }
                }
            } else {
                SetBoneGizmoActive(i, active: false);
            }
        }
        for (int j = 0; j < boneGizmos.Length; j++) {
            if (!(boneGizmos[j] == null) && boneGizmos[j].gameObject.activeSelf) {
                // idx is cleared after the create call, so armour is created only once in a frame.
                if (idx > 0 && base.input.confirm && !base.input.onGui) {
                    base.mechaArmorModel.CreateBoneArmor(idx);
                    idx = 0;
                }
                // The picked gizmo grows toward maxSize and the others shrink toward minSize.
                boneGizmos[j].UpdateT(j == idx);
            }
        }
        bool flag = false;
        if (base.input.cancel) {
            base.input.UseCancel();
            flag = true;
        }
        if (base.input.escape) {
            base.input.UseEscape();
            flag = true;
        }
        // Cancel and escape are both consumed before the brush mode is left.
        if (flag) {
            mechaEditor.brushMode = UIMechaEditor.EBrushMode.None;
        }
    }

    private void SetBoneGizmoActive(int boneId, bool active) {
        if (active) {
            CreateBoneGizmo(boneId);
        } else if (boneGizmos[boneId] != null && boneGizmos[boneId].gameObject.activeSelf) {
            boneGizmos[boneId].gameObject.SetActive(value: false);
        }
    }

    /// <summary>
    /// Creates the gizmo for a bone lazily, as a child at identity scaled to the bone's voxel size;
    /// later calls only reactivate it.
    /// </summary>
    private UIMechaCreateBoneGizmo CreateBoneGizmo(int boneId) {
        if (boneModels[boneId] == null) {
            return null;
        }
        if (boneGizmos[boneId] == null) {
            UIMechaCreateBoneGizmo uIMechaCreateBoneGizmo = Object.Instantiate(gizmoPrefab, boneModels[boneId].transform);
            CommonUtils.SetTransformIdentity(uIMechaCreateBoneGizmo);
            uIMechaCreateBoneGizmo.SetVoxelSize(boneModels[boneId].voxelSize);
            // The starting size depends on the bone's default box: x up to 5 gives 3×1×3, then z
            // up to 7 gives 4×1×4, else 5×1×5; defBox (8, _, 6) gives 4×1×4.
            if (boneModels[boneId].defBox.x <= 5) {
                uIMechaCreateBoneGizmo.minSize = new Vector3(3f, 1f, 3f);
            } else if (boneModels[boneId].defBox.z <= 7) {
                uIMechaCreateBoneGizmo.minSize = new Vector3(4f, 1f, 4f);
            } else {
                uIMechaCreateBoneGizmo.minSize = new Vector3(5f, 1f, 5f);
            }
            uIMechaCreateBoneGizmo.maxSize = boneModels[boneId].defBox;
            uIMechaCreateBoneGizmo.SetBlockSize(uIMechaCreateBoneGizmo.minSize);
            uIMechaCreateBoneGizmo.gameObject.SetActive(value: true);
            boneGizmos[boneId] = uIMechaCreateBoneGizmo;
            return uIMechaCreateBoneGizmo;
        }
        if (!boneGizmos[boneId].gameObject.activeSelf) {
            boneGizmos[boneId].gameObject.SetActive(value: true);
        }
        return boneGizmos[boneId];
    }

    private void OnSelectedArmorChange() {
        // ClearSelection in _OnOpen runs before this handler is added, so only later selections
        // end the brush.
        if (active && (base.selection.boneId > 0 || base.selection.partId > 0)) {
            mechaEditor.brushMode = UIMechaEditor.EBrushMode.None;
        }
    }
}
