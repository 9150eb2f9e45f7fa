// Stands in for the translucent-image asset: an image that blurs what lies behind it; here a plain image that keeps
// its settings.
namespace UnityEngine.UI
{
	public class TranslucentImage : Image
	{
	}
}
