/*
 * Drives the copy, paste and mirror buttons of a bone inspector panel: copy stores the current
 * bone's armor in the editor's shared clipboard, paste applies that clipboard to the current bone,
 * and mirror copies this bone's armor onto the bone named by the model's mirror id. Button
 * availability is recomputed on open and on every update from the clipboard's contents and the
 * mirror id. Mirroring records source and destination ids in fields, then either runs at once or
 * waits on a confirmation box whose callbacks both end by clearing those fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMechaBoneInspectorInfo : UIMechaBoneInspectorBase
{
    public Button copyButton;

    public Button pasteButton;

    public Button mirrorButton;

    /// <summary>
    /// Pending mirror destination and source bone ids, set before any confirmation box opens and
    /// read by DoMirror; zero means nothing is pending.
    /// </summary>
    private int _mirrorDstId;

    private int _mirrorSrcId;

    /// <summary>
    /// The open confirmation box, non-null only while a mirror waits for the user's answer.
    /// </summary>
    private UIMessageBox mirrorQuery;

    protected override void _OnCreate()
    {
    }

    protected override void _OnDestroy()
    {
    }

    protected override bool _OnInit()
    {
        return true;
    }

    protected override void _OnFree()
    {
    }

    protected override void _OnRegEvent()
    {
        copyButton.onClick.AddListener(OnCopyButtonClick);
        pasteButton.onClick.AddListener(OnPasteButtonClick);
        mirrorButton.onClick.AddListener(OnMirrorButtonClick);
    }

    protected override void _OnUnregEvent()
    {
        copyButton.onClick.RemoveAllListeners();
        pasteButton.onClick.RemoveAllListeners();
        mirrorButton.onClick.RemoveAllListeners();
    }

    protected override void _OnOpen()
    {
        if (mechaEditor.boneClipboard == null || mechaEditor.boneClipboard.isEmpty)
        {
            pasteButton.interactable = false;
        }
        else
        {
            pasteButton.interactable = true;
        }
        if (boneArmorModel.mirrorId > 0)
        {
            mirrorButton.interactable = true;
        }
        else
        {
            mirrorButton.interactable = false;
        }
    }

    protected override void _OnClose()
    {
        pasteButton.interactable = false;
        mirrorButton.interactable = false;
        if (mirrorQuery != null)
        {
            // Dismisses a pending mirror confirmation through its first button before the panel
            // closes; the call below clears the pending state whichever callback that button
            // triggers.
            mirrorQuery.OnButton1Click();
        }
        RevertMessageTempState();
    }

    protected override void _OnUpdate()
    {
        height = 90f;
        // Same checks as _OnOpen, repeated each frame so the buttons follow clipboard and mirror
        // changes made while the panel stays open.
        if (mechaEditor.boneClipboard == null || mechaEditor.boneClipboard.isEmpty)
        {
            pasteButton.interactable = false;
        }
        else
        {
            pasteButton.interactable = true;
        }
        if (boneArmorModel.mirrorId > 0)
        {
            mirrorButton.interactable = true;
        }
        else
        {
            mirrorButton.interactable = false;
        }
    }

    public void OnCopyButtonClick()
    {
        // Copies only a bone that exists, has a nonzero id and holds armor; otherwise the
        // clipboard is left as it was.
        if (!(boneArmorData == null) && boneArmorData.boneId != 0 && !boneArmorData.isEmpty)
        {
            VFAudio.Create("ui-click-1");
            if (mechaEditor.boneClipboard == null)
            {
                // The clipboard is created on the first copy, keyed to that bone's id; later
                // copies reuse it and overwrite its contents.
                mechaEditor.boneClipboard = new BoneArmor(boneArmorData.boneId);
            }
            mechaEditor.boneClipboard.CopySameFromAnotherBone(boneArmorData);
        }
    }

    public void OnPasteButtonClick()
    {
        if (mechaEditor.boneClipboard != null && !mechaEditor.boneClipboard.isEmpty)
        {
            VFAudio.Create("ui-click-1");
            mechaArmorModel.CopyPasteBoneArmor(mechaEditor.boneClipboard, boneId);
        }
    }

    public void OnMirrorButtonClick()
    {
        int mirrorId = boneArmorModel.mirrorId;
        // Skips bones with no mirror and bones that mirror themselves, so source and destination
        // ids differ.
        if (mirrorId != 0 && mirrorId != boneId)
        {
            BoneArmorModel mirrorModel = mechaEditor.mechaArmorModel.boneModels[mirrorId];
            if (!(mirrorModel == null))
            {
                _mirrorDstId = mirrorId;
                _mirrorSrcId = boneId;
                // Asks for confirmation only when the destination already holds an armor object;
                // an empty destination is mirrored at once.
                if (mirrorModel.hasArmorObject)
                {
                    mirrorQuery = UIMessageBox.Show(Localization.Translate("镜像提示窗标题"), Localization.Translate("镜像提示窗文字"), Localization.Translate("取消"), Localization.Translate("执行镜像"), 2, RevertMessageTempState, DoMirror);
                }
                else
                {
                    DoMirror();
                }
            }
        }
    }

    private void DoMirror()
    {
        VFAudio.Create("ui-click-1");
        // Copies from the source id to the destination id recorded by OnMirrorButtonClick, then
        // clears those ids and the box reference.
        mechaArmorModel.CopyPasteBoneArmor(_mirrorSrcId, _mirrorDstId);
        RevertMessageTempState();
    }

    private void RevertMessageTempState()
    {
        _mirrorDstId = 0;
        _mirrorSrcId = 0;
        mirrorQuery = null;
    }
}
