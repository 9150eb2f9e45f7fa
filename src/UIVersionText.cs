/*
 * Shows a localized label and the full game version, plus the account's user name on a second line
 * when one exists. Refresh is polled every frame but rebuilds the text only on its first call or
 * when the displayed account changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIVersionText : MonoBehaviour
{
    [SerializeField]
    public Text textComp;

    private AccountData displayAccount = AccountData.NULL;

    private bool firstFrame = true;

    public string prefix;

    private void Start()
    {
        Refresh();
        Localization.OnLanguageChange += this.OnLanguageChange;
    }

    private void OnDestroy()
    {
        Localization.OnLanguageChange -= this.OnLanguageChange;
    }

    private void OnEnable()
    {
        // A nonzero userId makes the next Refresh outside a running game reset the account to
        // AccountData.NULL and rebuild the text.
        this.displayAccount.userId = ulong.MaxValue;
        this.Refresh();
    }

    private void Update()
    {
        this.Refresh();
    }

    private void Refresh()
    {
        if (this.textComp != null)
        {
            bool accountChangeFlag = false;
            // Outside a running game, or in the menu demo, any account with a nonzero userId is
            // replaced by AccountData.NULL.
            if (GameMain.data != null && !GameMain.instance.isMenuDemo && GameMain.isRunning)
            {
                if (this.displayAccount != GameMain.data.account)
                {
                    this.displayAccount = GameMain.data.account;
                    accountChangeFlag = true;
                }
            }
            else
            {
                if (this.displayAccount.userId != 0)
                {
                    this.displayAccount = AccountData.NULL;
                    accountChangeFlag = true;
                }
            }
            if (this.firstFrame || accountChangeFlag)
            {
                string str = "";
                str = displayAccount.detail.userName;
                prefix = "抢先体验Steam";
                if (string.IsNullOrEmpty(str))
                {
                    this.textComp.text = Localization.Translate(prefix) + " " + GameConfig.gameVersion.ToFullString();
                }
                else
                {
                    this.textComp.text = Localization.Translate(prefix) + " " + GameConfig.gameVersion.ToFullString() + "\r\n" + str;
                }
            }
        }
        // Cleared even when textComp is null.
        this.firstFrame = false;
    }

    private void OnLanguageChange()
    {
        this.Refresh();
    }
}
