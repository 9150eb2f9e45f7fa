/*
 * Each frame, calls UnlockSpecialItem on the current game history for every ticked inspector flag,
 * passing that flag's fixed item id. Nothing happens while no history is loaded.
 */
using UnityEngine;

public class TestItemPicked : MonoBehaviour
{
    [SerializeField]
    private bool itemMemoryUnitPicked;

    [SerializeField]
    private bool siliconNeuronPicked;

    [SerializeField]
    private bool reassemblerPicked;

    [SerializeField]
    private bool singularityPicked;

    [SerializeField]
    private bool virtualParticlePicked;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        GameHistoryData payload = GameMain.history;

        if (payload == null)
        {
            return;
        }

        // The flags are never cleared, so a ticked item is unlocked again every frame until it is
        // unticked.
        if (itemMemoryUnitPicked)
        {
            payload.UnlockSpecialItem(5201);
        }

        if (siliconNeuronPicked)
        {
            payload.UnlockSpecialItem(5202);
        }

        if (reassemblerPicked)
        {
            payload.UnlockSpecialItem(5203);
        }

        if (singularityPicked)
        {
            payload.UnlockSpecialItem(5204);
        }

        if (virtualParticlePicked)
        {
            payload.UnlockSpecialItem(5205);
        }
    }
}
