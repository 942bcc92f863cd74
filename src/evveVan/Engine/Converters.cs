/*
 * Turns a native search results item into a managed SearchResultsItem by reading fields at fixed
 * byte offsets.
 */
namespace evveVan.Engine
{
	public static class Converters
	{
		// copies the native item's file name (+8), title (+12) and type (+67)
		internal static unsafe SearchResultsItem MakeResultsItem( dtsSearchResultsItem* item )
		{
			SearchResultsItem result = new SearchResultsItem();
			// A null text pointer becomes "" here, as AsString maps null to "".
			result.FileName = Module1.AsString((sbyte*)*(int*)((byte*)item + 8));
			result.Title = Module1.AsString((sbyte*)*(int*)((byte*)item + 12));
			result.TypeId = (TypeId)(*(int*)((byte*)item + 67));
			return result;
		}
	}
}
