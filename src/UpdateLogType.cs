// The headings of the update log, in the order they are listed under each version.
public enum UpdateLogType
{
	Features,
	Changes,
	Balance,
	Bugfix,
	Misc
}
