namespace evveVan.Engine
{
	// The native message codes of dtsMessage.
	public enum MessageCode
	{
		dtsnIndexMergeJobProgress = Module1.dtsnIndexMergeJobProgress,
		dtsnIndexVerifyProgress = Module1.dtsnIndexVerifyProgress
	}
}
