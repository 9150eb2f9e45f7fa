/*
 * Every interval ticks, tracks how the player uses one UI panel, picked by the second parameter,
 * and shows the tip and frees once enough has been seen. For the turret window and the guide book,
 * acc1 counts checks with the window open in total and acc2 counts those in the current unbroken
 * run. For the Dyson editor, acc2 counts consecutive checks where a node or frame brush is in
 * StressExceed. There, a left click on such a check or acc2 reaching acc_total shows the tip.
 */
using UnityEngine;

/// <summary>
/// The parameters are interval, panel, acc_total and acc_openOnce, in that order.
/// </summary>
public class ADV_UIPanelViewState : AdvisorDeterminator
{

	private int interval;
	private ETargetPanel panel;
    private int acc_total;
    private int acc_openOnce;
    private int acc1;
    private int acc2;



    protected override bool OnInit()
    {
        if (!base.OnInit())
        {
            return false;
        }
        if (this.parameters == null || this.parameters.Length < 4)
        {
            return false;
        }
        this.interval = (int)this.parameters[0];
        this.panel = (ETargetPanel)this.parameters[1];
        this.acc_total = (int)this.parameters[2];
        this.acc_openOnce = (int)this.parameters[3];
        return true;
    }

    protected override void OnGameTick(long time)
    {
		if ( time % this.interval == 0L )
		{
			if ( this.panel == ETargetPanel.TurretWindow  )
			{

                if (this.uiGame.turretWindow.active)
                {
                    this.acc1 += 1;
                    this.acc2 += 1;
                }
                else
                {
                    this.acc2 = 0;
                }

                // Example: interval 60, acc_total 10 and acc_openOnce 3 need ten open checks
                // overall, the last three in a row.
                if (this.acc1 >= this.acc_total && this.acc2 >= this.acc_openOnce)
                {
                    this.UnlockTip();
                    this.Free();
                }
			}
			else if ( this.panel == ETargetPanel.GuideBook )
			{
                // Tested before the counters are updated. A run that met both counts unlocks on
                // the first check that finds the window closed, before acc2 would be cleared.
                if (this.acc1 >= this.acc_total && this.acc2 >= this.acc_openOnce && !this.uiGame.tutorialWindow.active)
                {
                    UnlockTip();
                    Free();
                }
                else
                {
                    if (this.uiGame.tutorialWindow.active)
                    {
                        this.acc1 += 1;
                        this.acc2 += 1;
                    }
                    else
                    {
                        this.acc2 = 0;
                    }
                }
			}
			else if ( this.panel == ETargetPanel.DysonBrush )
			{
				if ( this.uiGame.dysonEditor.active )
				{
					UIDysonEditor.EBrushMode brushMode = this.uiGame.dysonEditor.brushMode;
                    if ( brushMode == UIDysonEditor.EBrushMode.Node || brushMode == UIDysonEditor.EBrushMode.FrameGeo || brushMode == UIDysonEditor.EBrushMode.FrameEuler )
					{
                        // Brushes are indexed by the brush mode's integer value.
                        UIDysonBrush brush = this.uiGame.dysonEditor.brushes[(int)brushMode];
						if ( brushMode == UIDysonEditor.EBrushMode.Node )
						{

							if( ((UIDysonBrush_Node)brush ).condition == UIDysonBrush_Node.BuildCondition.StressExceed )
							{
								// GetKeyDown is true only in the frame the key goes down, so a
								// click counts only if it lands on a check tick.
								if (Input.GetKeyDown(KeyCode.Mouse0))
								{
									UnlockTip();
									Free();
								}
								else
								{
									acc2++;
								}
							}
							else
							{
								acc2 = 0;
							}
						}
						else if ( brushMode == UIDysonEditor.EBrushMode.FrameGeo || brushMode == UIDysonEditor.EBrushMode.FrameEuler )
						{
							if (((UIDysonBrush_Frame)brush).condition == UIDysonBrush_Frame.BuildCondition.StressExceed)
							{
                                if (Input.GetKeyDown(KeyCode.Mouse0))
                                {
                                    UnlockTip();
                                    Free();
                                }
								else
								{
                                    acc2++;
                                }
							}
							else
							{
								acc2 = 0;
							}
						}
						else
						{
							acc2 = 0;
						}

						// Without a click, acc_total consecutive StressExceed checks also unlock.
						if ( acc2 >= acc_total )
						{
							UnlockTip();
							Free();
						}

					}
				}
				else
				{
					// Closing the editor breaks the run.
					acc2 = 0;
				}
			}
		}
    }

    /// <summary>
    /// Cast from the second parameter: 0 is the turret window, 1 the guide book, 2 the Dyson brush.
    /// </summary>
    public enum ETargetPanel
	{
		TurretWindow,
        GuideBook,
        DysonBrush
    }

}
