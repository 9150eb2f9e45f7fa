/*
 * Hosts the player's main package grid and the delivery panel in one window and sizes the window
 * to fit both. Init takes the main player and history from the GameData passed in, while create
 * and destroy manage the two child components. Each open binds the grid to the current package and
 * closing frees it again. Resizing runs on open and whenever either package reports a size change.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIInventoryWindow : ManualBehaviour
{
    [SerializeField] public RectTransform windowTrans;
    [SerializeField] public Text titleText;
    [SerializeField] public UIStorageGrid inventory;
    [SerializeField] public UIPlayerDeliveryPanel deliveryPanel;
    public GameData gameData;
    public Player player;
    public GameHistoryData history;

    private Vector2 windowOriginSize;

    protected override void _OnCreate()
    {
        inventory._Create();
        deliveryPanel._Create();
        // Records the size set in the layout at creation.
        windowOriginSize = windowTrans.sizeDelta;
    }

    protected override void _OnDestroy()
    {
        deliveryPanel._Destroy();
        inventory._Destroy();
    }

    protected override bool _OnInit()
    {
        gameData = data as GameData;
        player = gameData.mainPlayer;
        history = gameData.history;

        deliveryPanel._Init(player);

        return true;
    }

    protected override void _OnFree()
    {
        deliveryPanel._Free();
        player = null;
        history = null;
    }

    protected override void _OnRegEvent()
    {
        // Both size events share one handler, since either one changes the window dimensions.
        player.deliveryPackage.onSizeChange += OnPlayerDeliveryPackageSizeChange;
        player.package.onStorageSizeChange += OnPlayerDeliveryPackageSizeChange;
    }

    protected override void _OnUnregEvent()
    {
        player.deliveryPackage.onSizeChange -= OnPlayerDeliveryPackageSizeChange;
        player.package.onStorageSizeChange -= OnPlayerDeliveryPackageSizeChange;
    }

    protected override void _OnOpen()
    {
        OnPlayerDeliveryPackageSizeChange();
        // The grid is bound on every open and freed in _OnClose, so it never keeps a package
        // across openings.
        inventory._Init(player.package);
        inventory._Open();
        deliveryPanel.DetermineVisible();
        transform.SetAsLastSibling();
    }

    protected override void _OnClose()
    {
        deliveryPanel._Close();
        inventory._Close();
        inventory._Free();
    }

    protected override void _OnUpdate()
    {
        inventory._Update();
        // Visibility is checked again every frame before the panel updates.
        deliveryPanel.DetermineVisible();
        deliveryPanel._Update();
    }

    protected override void _OnLateUpdate()
    {
        deliveryPanel._LateUpdate();
    }

    private void OnPlayerDeliveryPackageSizeChange()
    {
        bool flag = player.deliveryPackage.activeCount > 0;
        // Extra width is added only while the delivery package has active slots, e.g. 3 columns
        // add 3 * 50 + 6 = 156.
        float num = (float)(flag ? (player.deliveryPackage.colCount * 50 + 6) : 0);
        float num2 = (float)(flag ? 26 : 0);
        // Rows are size / 10 rounded up, e.g. a size of 25 gives (24 / 10) + 1 = 3 rows, so the
        // height is 110 + 150 = 260, plus 26 when delivery is shown.
        windowTrans.sizeDelta = new Vector2(588f + num, 110 + ((player.package.size - 1) / 10 + 1) * 50 + num2);
    }
}
