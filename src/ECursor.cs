/// <summary>
/// Mouse cursor shapes; the value indexes UICursor's cursor texture table, so the order matches it.
/// </summary>
public enum ECursor
{
	Default,
	Transfer,
	TargetIn,
	TargetOut,
	TargetA,
	TargetB,
	Ban,
	Delete,
	Reform,
	DysonNodeCreate,
	DysonPainter,
	DysonEyedropper,
	DysonEraser,
	Upgrade,
	Downgrade,
	Blank,
	Remove
}
