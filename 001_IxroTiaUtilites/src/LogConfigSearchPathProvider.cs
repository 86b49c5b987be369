/*
 * Declares an abstract SearchPathsProvider subtype that adds no members.
 */
namespace IxroTia.Utilites
{
	public abstract class LogConfigSearchPathProvider : SearchPathsProvider
	{
	}
}
