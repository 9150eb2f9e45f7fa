/*
 * Shows one error panel when XLogHandler reports an exception, fatal error or failed assertion.
 * _OnRegEvent subscribes ShowError and ShowAssertionFailed to XLogHandler, and _OnUnregEvent
 * removes them. Both handlers act only while the log text is empty, so only the first report is
 * shown. They pick one of three tip texts by whether the game is running, loading or neither,
 * store the message and stack trace, and open the panel.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIFatalErrorTip : ManualBehaviour
{
    /// <summary>
    /// Set in _OnCreate and cleared in _OnDestroy; ClearError does nothing while it is null.
    /// </summary>
    public static UIFatalErrorTip instance { get; private set; }
    [SerializeField] public RectTransform rectTrans;
    [SerializeField] public Text tipText0;
    [SerializeField] public Text tipText1;
    [SerializeField] public Text tipText2;
    [SerializeField] public Text errorLogText;
    [SerializeField] public Text cntText;
    int count;
    protected override void _OnCreate()
    {
        instance = this;
    }
    protected override void _OnDestroy()
    {
        instance = null;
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
        XLogHandler.onException += ShowError;
        XLogHandler.onFatalError += ShowError;
        XLogHandler.onAssertionFailed += ShowAssertionFailed;
    }
    protected override void _OnUnregEvent()
    {
        XLogHandler.onException -= ShowError;
        XLogHandler.onFatalError -= ShowError;
        XLogHandler.onAssertionFailed -= ShowAssertionFailed;
    }
    protected override void _OnOpen()
    {
        // Fits the panel to the stored message: a preferred text height of 300 makes the panel 345
        // high and the text rect 302.
        rectTrans.sizeDelta = new Vector2(rectTrans.sizeDelta.x, errorLogText.preferredHeight + 45);
        errorLogText.rectTransform.sizeDelta = new Vector2(errorLogText.rectTransform.sizeDelta.x, errorLogText.preferredHeight + 2);
        count = 0;
    }
    protected override void _OnClose()
    {
        // Emptying the log re-arms ShowError and ShowAssertionFailed, since both skip any report
        // while text is present.
        errorLogText.text = "";
        count = 0;
    }
    public static void ClearError()
    {
        if (instance == null) return;
        instance._Close();
    }
    public void ShowError(string errorString, string stackTrace)
    {
        // The counter and its label update on every call, even when a report arrives while an
        // earlier error is already shown.
        count++;
        cntText.text = count.ToString();
        if (string.IsNullOrEmpty(errorLogText.text))
        {
            // Running or loading outside the menu demo sets GameMain.errored; in the menu demo or
            // any other state, the generic tip shows and the flag is left alone.
            if (GameMain.isRunning && !GameMain.instance.isMenuDemo)
            {
                tipText0.gameObject.SetActive(false);
                tipText1.gameObject.SetActive(true);
                tipText2.gameObject.SetActive(false);
                GameMain.errored = true;
            }
            else if (GameMain.isLoading && !GameMain.instance.isMenuDemo)
            {
                tipText0.gameObject.SetActive(false);
                tipText1.gameObject.SetActive(false);
                tipText2.gameObject.SetActive(true);
                GameMain.errored = true;
            }
            else
            {
                tipText0.gameObject.SetActive(true);
                tipText1.gameObject.SetActive(false);
                tipText2.gameObject.SetActive(false);
            }
            errorLogText.text = errorString + "\r\n" + stackTrace;
            _Open();
        }
    }
    public void ShowAssertionFailed(string errorString, string stackTrace)
    {
        if (string.IsNullOrEmpty(errorLogText.text))
        {
            // Unlike ShowError, this branch ignores isMenuDemo, and an assertion during menu-demo
            // loading is dropped without showing anything.
            if (GameMain.isRunning)
            {
                tipText0.gameObject.SetActive(false);
                tipText1.gameObject.SetActive(true);
                tipText2.gameObject.SetActive(false);
                GameMain.errored = true;
            }
            else if (GameMain.isLoading)
            {
                if (GameMain.instance.isMenuDemo)
                {
                    return;
                }
                tipText0.gameObject.SetActive(false);
                tipText1.gameObject.SetActive(false);
                tipText2.gameObject.SetActive(true);
                GameMain.errored = true;
            }
            else
            {
                tipText0.gameObject.SetActive(true);
                tipText1.gameObject.SetActive(false);
                tipText2.gameObject.SetActive(false);
            }
            errorLogText.text = "Assertion Failed: " + errorString + "\r\n" + stackTrace;
            _Open();
        }
    }
}
