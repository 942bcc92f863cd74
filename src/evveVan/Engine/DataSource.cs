namespace evveVan.Engine
{
	// Handed in by callers and kept in a slot; nothing is called on it.
	public class DataSource
	{
	}
}
