using UnityEngine;

/// <summary>
/// Panel with the details of the planetary shield. It shares its screen spot with the dark fog
/// monitor, which moves aside while this panel is open.
/// </summary>
public class UIShieldDetail : ManualBehaviour
{
	public bool dfMonitorConflict => base.active;
}
