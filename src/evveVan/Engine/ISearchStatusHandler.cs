/*
 * Receives found items and the file or index now being searched.
 */
namespace evveVan.Engine
{
	public interface ISearchStatusHandler
	{
		void OnFound( SearchResultsItem item );

		void OnSearchingFile( string fileName );

		void OnSearchingIndex( string indexPath );
	}
}
