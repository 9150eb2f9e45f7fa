/*
 * Collects the cosmic messages of the loaded scenario into a list and shows their doodad names in
 * the inspector. When goToTarget is ticked, it fast-travels the main player to the chosen
 * message's position.
 */
using System.Collections.Generic;
using UnityEngine;

public class TestLocateCosmicMessages : MonoBehaviour
{
    private List<CosmicMessageData> messagesList;

    [SerializeField]
    private int targetIndex = 1;

    [SerializeField]
    private string[] doodadName;

    [SerializeField]
    private bool goToTarget = false;

    // Start is called before the first frame update
    void Start()
    {
        this.messagesList = new List<CosmicMessageData>();
    }

    // Update is called once per frame
    void Update()
    {
        // targetIndex counts the listed messages from 1; LocateAllMessages must run first or the
        // list lookup fails.
        if(goToTarget && this.doodadName != null && this.targetIndex != 0){
            

            Player player = GameMain.mainPlayer;

            if (player == null)
            {
                return;
            }

            // goToTarget is cleared only after travel starts; with no player, the early return
            // leaves it set, so the jump is retried next frame.
            player.controller.actionSail.StartFastTravelToUPosition(this.messagesList[this.targetIndex - 1].uPosition);
            this.goToTarget = false;
        }
    }

    [ContextMenu("Locate Messages")]
    public void LocateAllMessages()
    {
        if(GameMain.gameScenario != null){
            CosmicMessageData[] messages = GameMain.gameScenario.cosmicMessageManager.messages;
            // Slot 0 is skipped and entries with protoId 0 are ignored, while Contains stops
            // repeated runs from adding the same entry twice.
            for (int i = 1; i < messages.Length; i++)
            {
                if(messages[i].protoId != 0 && !this.messagesList.Contains(messages[i])){
                    this.messagesList.Add(messages[i]);
                }
            }

            // doodadName is rebuilt parallel to messagesList, so doodadName[k - 1] names the
            // message that targetIndex k selects.
            this.doodadName = new string[this.messagesList.Count];
            for (int i = 0;i < this.doodadName.Length;i++)
            {
                this.doodadName[i] = LDB.doodads.Select(this.messagesList[i].doodadProtoId).Name;
            }

        }
    }
}
