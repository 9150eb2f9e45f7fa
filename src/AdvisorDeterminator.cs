    /// <summary>
    /// Caches the scenario's advisor logic and the game UI on init and clears both on free;
    /// UnlockTip uses them to mark the tip for protoId as used, then asks the UI to show it.
    /// </summary>
    public class AdvisorDeterminator : DeterminatorBase
    {
        public AdvisorLogic advisorLogic;
        public UIGame uiGame;

        protected override bool OnInit()
        {
            advisorLogic = GameMain.gameScenario.advisorLogic;

            uiGame = UIRoot.instance.uiGame;

            return true;
        }

        protected override void OnFree()
        {
            advisorLogic = null;
            uiGame = null;
        }

        public void UnlockTip()
        {
            advisorLogic.SetAdvisorTipUsed(protoId);
            uiGame.RequestAdvisorTip(protoId);
        }
    }
