/*
 * Foldable panel for naming, thumbnailing and saving the mecha appearance to a file in the mecha
 * folder. A dedicated camera renders into a render texture created in _OnCreate. Capture reads it
 * back, encodes a PNG and stores those bytes as the appearance thumbnail, which _OnOpen loads back
 * into a display texture. Each frame _OnUpdate eases the panel height, validates the file name,
 * flags an existing file and enables the save button. Saving stores the target path in
 * _savefilepath and either saves at once or waits for an overwrite confirmation; DoSave then
 * writes the file, clears the path and refreshes the load group's file list.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UIMechaSaveGroup : ManualBehaviour
{
    // 复合控件引用
    public UIMechaEditor mechaEditor;

    public RectTransform rectTrans;
    public Camera snapshotCamera;
    /// <summary>
    /// Render target for the snapshot camera, owned by this group and released in _OnDestroy.
    /// </summary>
    private RenderTexture rtex;
    /// <summary>
    /// Texture shown in thumbnailImage; every replacement destroys the previous one first.
    /// </summary>
    private Texture2D thumbnailTex;
    [SerializeField] public Button foldButton;
    [SerializeField] public Button expandButton;
    private RectTransform foldButtonTrans;
    private RectTransform expandButtonTrans;
    public GameObject foldGroup0;
    public UnityEngine.UI.RawImage thumbnailImage;
    public InputField nameInput;
    public InputField fileInput;
    public GameObject fileErrorTipGroup;
    public Text fileErrorTipText;
    public Text fileExistTipText;
    public Button saveButton;

    // 运行参数

    private int height0 = 230;
    private float _height;
    private float _contentHeight;
    private float _posY;

    public float height
    {
        get => _height;
        set
        {
            _height = value;
            rectTrans.sizeDelta = new Vector2(rectTrans.sizeDelta.x, (int)(_height + .5f));
        }
    }
    public float posY
    {
        get => _posY;
        set
        {
            _posY = value;
            rectTrans.anchoredPosition = new Vector2(0, (int)(_posY + .5f));
        }
    }

    public bool expand = true;
    public bool fullExpanded => expand && height > (height0 - 5);

    // 保存消息状态

    string _savefilepath = "";


    // 虚函数实现

    protected override void _OnCreate()
    {
        _height = rectTrans.sizeDelta.y;

        foldButtonTrans = foldButton.transform as RectTransform;
        expandButtonTrans = expandButton.transform as RectTransform;

        // 准备一个 RenderTexture 用来渲染缩略图
        rtex = new RenderTexture(216, 280, 24, RenderTextureFormat.ARGB32);
        // 216 × 280 with a 24-bit depth buffer and 2× multisampling; the capture reads back at
        // this size.
        rtex.antiAliasing = 2;

        // 用上面的 RT 来赋值摄像机目标纹理
        snapshotCamera.targetTexture = rtex;
    }
    protected override void _OnDestroy()
    {
        // 释放上面创建过的 RT
        if (rtex != null)
        {
            rtex.Release();
            rtex = null;
        }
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
        foldButton.onClick.AddListener(OnFoldButtonClick);
        expandButton.onClick.AddListener(OnExpandButtonClick);

        nameInput.onEndEdit.AddListener(OnNameInputSubmit);
    }
    protected override void _OnUnregEvent()
    {
        foldButton.onClick.RemoveAllListeners();
        expandButton.onClick.RemoveAllListeners();
        nameInput.onEndEdit.RemoveAllListeners();
    }

    protected override void _OnOpen()
    {
        expand = true;
        _contentHeight = height0;
        height = _contentHeight;

        // 销毁旧纹理
        if (thumbnailTex != null)
        {
            Destroy(thumbnailTex);
            thumbnailTex = null;
        }

        // 如果缩略图功能可用
        if (mechaEditor.mechaAppearance.thumbnail != null)
        {
            // 创建一个空的纹理对象
            thumbnailTex = new Texture2D(rtex.width, rtex.height, TextureFormat.RGBA32, false);
            // LoadImage decodes the PNG or JPG bytes and resizes the texture to the image, so the
            // initial size only matters until it succeeds; on failure the texture is dropped and
            // the panel shows no thumbnail.
            if (!thumbnailTex.LoadImage(mechaEditor.mechaAppearance.thumbnail))
            {
                Destroy(thumbnailTex);
                thumbnailTex = null;
            }
        }

        // 配置这个纹理
        if (thumbnailTex != null)
        {
            thumbnailTex.wrapMode = TextureWrapMode.Clamp;
        }

        // 设置UI图片背景
        thumbnailImage.texture = thumbnailTex;
    }

    protected override void _OnClose()
    {
        // 清空保存窗口状态留下的信息
        _savefilepath = "";

        // 清空文件名栏
        fileInput.text = "";

        // 不可点击保存
        saveButton.interactable = false;

        // 清除图片背景
        thumbnailImage.color = Color.clear;
        // The image is hidden by colour as well as by texture; _OnUpdate restores white once a
        // texture is set.
        thumbnailImage.texture = null;

        // 释放纹理对象
        if (thumbnailTex != null)
        {
            Destroy(thumbnailTex);
            thumbnailTex = null;
        }
    }

    protected override void _OnUpdate()
    {
        // 计算展开状态的高度
        _contentHeight = height0;

        float k = 0.25f;
        // Each frame covers a quarter of the remaining distance to 230 or 34, e.g. 34 → 83 →
        // 119.75 while expanding.
        height = Mathf.Lerp(height, expand ? _contentHeight : 34, k);

        // 是否完全展开
        if (fullExpanded)
        {
            foldGroup0.gameObject.SetActive(true);
        }
        else
        {
            foldGroup0.gameObject.SetActive(false);
        }


        // 刷新另存文件信息
        string path = fileInput.text;
        bool empty = string.IsNullOrEmpty(path);
        // Validity requires a non-empty name that CommonUtils accepts; the same rule gates saving
        // in OnSaveButtonClick.
        bool valid = !empty && CommonUtils.IsValidFileName(path);
        bool exist = false;

        if (nameInput.isFocused)
        {
            nameInput.placeholder.enabled = false;
        }
        else
        {
            // While the field is not being edited it mirrors overrideName each frame, so outside
            // edits appear; while focused, the user's typing is left alone and the placeholder
            // hidden.
            nameInput.text = mechaEditor.mechaAppearance.overrideName;
            nameInput.placeholder.enabled = string.IsNullOrEmpty(nameInput.text);
        }

        fileErrorTipGroup.gameObject.SetActive(!valid);
        if (valid)
        {
            var fullpath = GameConfig.mechaFolder + path + ".mecha";
            // The file currently open in the editor does not count as existing, so saving back to
            // it shows no warning.
            if (!fullpath.Equals(mechaEditor.mechaFilename) && File.Exists(fullpath))
            {
                exist = true;
            }
            fileErrorTipText.text = "";
        }
        else
        {
            // Empty names and rejected names get different translated messages.
            fileErrorTipText.text = Localization.Translate(empty ? "空机甲文件名" : "无效机甲文件名");
        }

        fileExistTipText.gameObject.SetActive(exist);
        // An existing file leaves saving enabled and only shows the tip.
        saveButton.interactable = valid;
        thumbnailImage.color = thumbnailImage.texture == null ? Color.clear : Color.white;

        // 刷新顶部按钮
        UpdateTopButtons();
    }
    protected override void _OnLateUpdate()
    {
    }

    // 功能实现

    /// <summary>
    /// 刷新顶部按钮
    /// </summary>
    private void UpdateTopButtons()
    {
        // 完全展开 则显示收缩按钮
        foldButton.gameObject.SetActive(expand && fullExpanded);
        expandButton.gameObject.SetActive(!expand && height < 50);
    }

    private void OnFoldButtonClick()
    {
        expand = false;
    }
    private void OnExpandButtonClick()
    {
        expand = true;
    }

    public void OnNameInputSubmit(string str)
    {
        mechaEditor.mechaAppearance.overrideName = nameInput.text;
        mechaEditor.titleGroup.RefreshNameText();
    }

    public void OnCaptureButtonClick()
    {
        try
        {
            // 打开摄像机渲染到 RT 上
            snapshotCamera.gameObject.SetActive(true);
            snapshotCamera.enabled = true;
            // The camera is switched on for a single manual render into rtex and switched off
            // straight after, so it does not keep rendering every frame.
            snapshotCamera.Render();

            snapshotCamera.enabled = false;
            snapshotCamera.gameObject.SetActive(false);

            // 释放缩略图
            thumbnailImage.texture = null;
            if (thumbnailTex != null)
            {
                Destroy(thumbnailTex);
                thumbnailTex = null;
            }

            // 创建一个空的纹理对象
            thumbnailTex = new Texture2D(rtex.width, rtex.height, TextureFormat.RGBA32, false);

            // 把渲染到 RT 上的内容复制到纹理上
            RenderTexture prev = RenderTexture.active;
            // ReadPixels copies from the active render texture, so rtex is made active for the
            // read and the previous target restored afterwards; Apply uploads the read pixels
            // before encoding.
            RenderTexture.active = rtex;
            thumbnailTex.ReadPixels(new Rect(0, 0, rtex.width, rtex.height), 0, 0);
            thumbnailTex.Apply();
            RenderTexture.active = prev;

            // 导出纹理图片
            var bytes = thumbnailTex.EncodeToPNG();

            // 释放上面创建出来的临时纹理
            Destroy(thumbnailTex);

            // 创建一个空的纹理对象
            thumbnailTex = new Texture2D(rtex.width, rtex.height, TextureFormat.RGBA32, false);

            // 导入图片 修改纹理
            thumbnailTex.LoadImage(bytes);

            // 配置这个纹理
            if (thumbnailTex != null)
            {
                // By this point the read-back texture has been encoded to PNG, destroyed, and
                // replaced by one loaded from those bytes, so the panel shows exactly the image
                // stored as the thumbnail.
                thumbnailTex.wrapMode = TextureWrapMode.Clamp;
            }

            // 设置UI图片背景
            thumbnailImage.texture = thumbnailTex;

            // 记录缩略图到机甲的APP部分
            mechaEditor.mechaAppearance.thumbnail = bytes;

            // The click sound plays only when every capture step succeeded; any exception is
            // caught and ignored, skipping the sound and all steps after it.
            VFAudio.Create("ui-click-0", null, Vector3.zero, true);
        }
        catch
        {
        }
    }

    public void OnSaveButtonClick()
    {
        // 未截图 先截图
        if (mechaEditor.mechaAppearance.thumbnail == null)
        {
            // A save always carries a thumbnail: without one, a capture runs first.
            OnCaptureButtonClick();
        }

        // 先判断文件名合法性
        string path = fileInput.text;
        // An empty or invalid name makes the click do nothing; the tip from _OnUpdate already
        // shows why.
        if (!string.IsNullOrEmpty(path) && CommonUtils.IsValidFileName(path))
        {
            // 覆盖判断
            var fullpath = GameConfig.mechaFolder + path + ".mecha";
            bool exist = false;
            if (!fullpath.Equals(mechaEditor.mechaFilename) && File.Exists(fullpath))
            {
                exist = true;
            }

            // 记录另存路径
            _savefilepath = fullpath;

            // 须覆盖
            if (exist)
            {
                // The prompt returns at once; one callback clears the pending path, the other runs
                // DoSave with the path stored above.
                UIMessageBox.Show(
                    Localization.Translate("覆盖机甲窗标题"),
                    Localization.Translate("覆盖机甲窗文字"),
                    Localization.Translate("取消"),
                    Localization.Translate("覆盖保存"),
                    2,
                    RevertMessageTempState,
                    DoSave);
                return;
            }

            // 立刻保存
            DoSave();
        }
    }

    public void OnExploreButtonClick()
    {
        VFAudio.Create("ui-click-0", null, Vector3.zero, true);
        Application.OpenURL(GameConfig.mechaFolder);
    }

    /// <summary>
    /// 执行保存功能
    /// </summary>
    public void DoSave()
    {
        // 没有保存路径
        if (string.IsNullOrEmpty(_savefilepath))
        {
            // Nothing is written once RevertMessageTempState has cleared the path, so a late
            // callback saves nothing.
            return;
        }

        // Success shows a confirmation; on failure no message is shown here, but the pending path
        // is still cleared and the file list refreshed.
        if (mechaEditor.SaveMechaAppearance(_savefilepath))
        {
            UIMessageBox.Show(
                Localization.Translate("保存成功窗标题"),
                Localization.Translate("保存成功窗文字"), Localization.Translate("确定"), 0);
        }
        RevertMessageTempState();

        // 刷新文件簿
        mechaEditor.loadGroup.RefreshFileEntries();
    }

    /// <summary>
    /// 恢复消息框
    /// </summary>
    public void RevertMessageTempState()
    {
        // Clears the pending path; DoSave treats null the same as empty.
        _savefilepath = null;
    }
}
