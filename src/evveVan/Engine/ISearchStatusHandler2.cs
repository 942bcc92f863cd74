namespace evveVan.Engine
{
	// Kept in a search job's handler slot; no member is called through it.
	public interface ISearchStatusHandler2
	{
	}
}
