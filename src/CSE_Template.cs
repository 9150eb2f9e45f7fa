/*
 * Empty cutscene executor that adds nothing to its base class.
 */
using UnityEngine;

public class CSE_Template : CutsceneExecutor
{

}
