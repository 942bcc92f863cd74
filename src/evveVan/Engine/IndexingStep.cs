namespace evveVan.Engine
{
	// The native step numbers of dtsIndexProgressInfo.
	public enum IndexingStep
	{
		ixStepMergingIndexes = Module1.ixStepMergingIndexes,
		ixStepVerifyingIndex = Module1.ixStepVerifyingIndex
	}
}
