/*
 * A delegate type that takes a Reader and returns a bool.
 */
namespace HTMLEngine
{
	namespace Core
	{
		internal delegate bool ReaderDelegate(Reader reader);
	}
}
