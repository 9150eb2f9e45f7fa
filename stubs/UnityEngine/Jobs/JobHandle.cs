// Stands in for Unity's job system (Unity.Jobs): the handle of a scheduled job.
namespace Unity.Jobs
{
	public struct JobHandle
	{
	}
}
