namespace evveVan.Engine
{
	// A document's native type id; the names are those of the ids the code names.
	public enum TypeId
	{
		Unknown = 0,
		Archive = 212,
		Html = 226,
		Pdf = 227,
		ArchiveItem = 232
	}
}
