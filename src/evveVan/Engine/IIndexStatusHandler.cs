/*
 * Receives indexing progress, each update carried in one IndexProgressInfo.
 */
namespace evveVan.Engine
{
	public interface IIndexStatusHandler
	{
		void OnProgressUpdate( IndexProgressInfo info );
	}
}
