/*
 * Resolution modes None, PerSegment and PerLine, declared inside the UnityEngine.UI.Extensions
 * namespace.
 */
namespace UnityEngine.UI.Extensions
{
	public enum ResolutionMode
    {
        None,
        PerSegment,
        PerLine
    }
}
