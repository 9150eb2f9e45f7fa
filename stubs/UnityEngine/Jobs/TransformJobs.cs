// Stands in for Unity's transform jobs (UnityEngine.Jobs): a job run over transforms.
namespace UnityEngine.Jobs
{
	public interface IJobParallelForTransform
	{
	}
}
