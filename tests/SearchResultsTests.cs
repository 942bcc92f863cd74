/*
 * Tests the search results wrappers and the handles they hold. The first test covers cached
 * counts, set operations, sorting by keys and releasing a handle. The second covers XML and URL
 * round trips, and the third the item cache of DSearchResults. The last test checks how an item's
 * display name and text are chosen from its file name, title, type and two flags. The shared Xml
 * has two items from index X, docIds 5 and 6, and each has Author and _key fields.
 */
using System.Linq;
using Xunit;

public unsafe class SearchResultsTests
{
	const string Xml = "<SearchResults request='cat' flags='3'><Item index='X' docId='5' hits='1,2' name='C:\\d\\a.pdf' title='T' typeId='227'><Field name='Author' value='Ann'/><Field name='_key' value='k5'/></Item>"
		+ "<Item index='X' docId='6'><Field name='Author' value='Bo'/><Field name='_key' value='k6'/></Item></SearchResults>";

	static sbyte* X = Native.Text("X");

	static int* Ints( params int[] values )
	{
		int* p = (int*)Module1.MemAlloc(4u * (uint)values.Length);
		for (int i = 0; i < values.Length; i++)
		{
			p[i] = values[i];
		}
		return p;
	}

	/// <summary>
	/// Reads the item at position i and returns its docId from offset 4, asserting the lookup
	/// succeeded.
	/// </summary>
	static int DocId( void* results, int i )
	{
		dtsSearchResultsItem* item = Native.New<dtsSearchResultsItem>();
		Assert.Equal(0, Module1.GetDocInfo((dtsSearchResults*)results, i, item));
		return Native.Int(item, 4);
	}

	static dtsSearchResults* R()
	{
		return Native.Results<dtsSearchResults>();
	}

	[Fact]
	public void CountsStayCachedUntilForcedAndSetsRefreshThem()
	{
		// view shares a's engine handle but keeps its own counts, so its counts change only when
		// UpdateCounts forces a refresh.
		dtsSearchResults* a = R(), b = R(), c = R(), view = Native.New<dtsSearchResults>();
		Native.SetInt(view, 4, Native.Int(a, 4));
		Assert.Equal(0, Module1.GetDocCount(view));
		// Docs 1 and 2 are added without hits and doc 3 with two hits, giving 3 docs and 2 hits. A
		// null index path is rejected with -1.
		Assert.Equal(0, Module1.AddItems(a, X, 2, Ints(1, 2)));
		Assert.Equal(0, Module1.AddItem(a, X, 3, 2, Ints(5, 6)));
		Assert.Equal(-1, Module1.AddItem(a, null, 4, 0, null));
		Assert.Equal(new[] { 3, 2 }, new[] { Module1.GetDocCount(a), Module1.GetHitCount(a) });
		// The total doc count is returned from offset 20 as stored, without consulting the handle.
		Native.SetInt(a, 20, 99);
		Assert.Equal(99, Module1.GetTotalDocCount(a));
		Module1.UpdateCounts(view, 0);
		Assert.Equal(0, Module1.GetDocCount(view));
		Module1.UpdateCounts(view, 1);
		Assert.Equal(new[] { 3, 2, 3 }, new[] { Module1.GetDocCount(view), Module1.GetHitCount(view), Module1.GetTotalDocCount(view) });
		Module1.AddItem(b, X, 2, 0, null);
		Module1.AddItem(b, X, 7, 0, null);
		// a becomes 1, 2, 3, 7, and intersecting it with b's 2 and 7 gives c two docs.
		Module1.UnionWith(a, b);
		Assert.Equal(4, Module1.GetDocCount(a));
		Assert.Equal(0, Module1.GetDocCount(c));
		Module1.IntersectionOf(c, a, b);
		Assert.Equal(2, Module1.GetDocCount(c));
		string[] keys = { "c", "a", "b", "d" };
		for (int i = 0; i < 4; i++)
		{
			// Keys go by position: doc 1 gets c, doc 2 a, doc 3 b, doc 7 d, so sorting by key
			// yields 2, 3, 1, 7.
			Module1.SetSortKey(a, i, Native.Text(keys[i]));
		}
		Module1.SortResults(a, 0, null);
		Assert.Equal(new[] { 2, 3, 1, 7 }, new[] { DocId(a, 0), DocId(a, 1), DocId(a, 2), DocId(a, 3) });
		Assert.Equal(Native.Int(a, 4), (int)Module1.GetResultsHandle(a));
		Module1.FreeSearchResultsHandle(a);
		// Freeing a's handle zeroes a's field, and the view sharing that handle now refreshes to 0
		// docs.
		Module1.UpdateCounts(view, 1);
		Assert.Equal(0, Native.Int(a, 4) + Module1.GetDocCount(view));
		Native.SetInt(view, 4, Native.Int(b, 4));
		// Clearing b's fields zeroes its handle field, but the engine results still hold b's two
		// docs.
		Module1.ClearSearchResultsFields(b);
		Module1.UpdateCounts(view, 1);
		Assert.Equal(2, Native.Int(b, 4) + Module1.GetDocCount(view));
	}

	[Fact]
	public void ResultsGoOutAndComeBackAsXmlAndUrls()
	{
		dtsSearchResults* r = R(), u = R();
		dtsSearchResultsItem* item = Native.New<dtsSearchResultsItem>();
		sbyte* buf = (sbyte*)Module1.MemAlloc(1000);
		Assert.Equal(0, Module1.GetDocCount(r));
		Module1.SerializeFromXml(r, Native.Text(Xml));
		Assert.Equal(2, Module1.GetDocCount(r));
		Module1.GetSearchRequest(r, buf, 64);
		Assert.Equal("cat", Native.Str(buf));
		// Flag 2 returns null, while flag 0 produces XML that loads into a second wrapper.
		Assert.True(Module1.SerializeAsXml(r, 2) == null);
		DSearchResults* d = Native.Results<DSearchResults>();
		Module1.SerializeFromXml(d, (sbyte*)Module1.SerializeAsXml(r, 0));
		Assert.Equal(1, Native.Int(d, 12));
		Assert.Equal(0, Module1.GetDocInfo((dtsSearchResults*)d, 0, item));
		Assert.Equal(new object[] { 5, "C:\\d\\a.pdf", "T", 227 }, new object[] { Native.Int(item, 4), Native.Str((void*)Native.Int(item, 8)), Native.Str((void*)Native.Int(item, 12)), Native.Int(item, 67) });
		// The return value is the string's length: "Author=Ann\n" is 11 characters and "_key=k5\n"
		// is 8, so 19.
		Assert.Equal(19, Module1.GetDocInfoStrings((dtsSearchResults*)d, 0, buf, 64));
		Assert.Equal("Author=Ann\n_key=k5\n", Native.Str(buf));
		Assert.Equal(new[] { -1, -1 }, new[] { Module1.GetDocInfo(r, 2, item), Module1.GetDocInfoStrings(r, 2, buf, 64) });
		// With no buffer the call returns an allocated string. With a buffer it returns the length
		// written, or -1 when 5 bytes are too few.
		sbyte* url = (sbyte*)Module1.UrlEncodeItem(r, 1, 1000, 0);
		Assert.Equal(Native.Str(url).Length, Module1.UrlEncodeItem(r, 1, buf, 1000));
		Assert.Equal(Native.Str(url), Native.Str(buf));
		Assert.Equal(-1, Module1.UrlEncodeItem(r, 1, buf, 5));
		Assert.True(Module1.UrlEncodeItem(r, 2, 1000, 0) == null);
		Assert.Equal(0, Module1.GetDocCount(u));
		// Decoding the URL for item 1 into empty results gives one doc, docId 6.
		Assert.Equal(0, Module1.UrlDecodeItem(u, url));
		Assert.Equal(new[] { 1, 6 }, new[] { Native.Int(u, 12), DocId(u, 0) });
		Assert.Equal(-1, Module1.UrlDecodeItem(u, Native.Text("bad")));
		dtsSearchFilter* f = Native.New<dtsSearchFilter>();
		*(int*)f = (int)Module1.GetSelections(r);
		Assert.Equal("X", Native.Str(Module1.GetIndexPath(f, 0)));
		Assert.Equal(new[] { 2, 5, 6 }, new[] { Native.Int(Module1.GetItems(f, 0), 0), Native.Int(Module1.GetItems(f, 0), 4), Native.Int(Module1.GetItems(f, 0), 8) });
		Module1.MakeReport(r, Native.New<dtsSearchReportJob>());
		Module1.MakePdfHighlightFile(r, 0, Native.Text("a.pdf"), Native.Text("t.pdf"));
		Assert.True(Module1.MakePdfWebHighlightFile(r, 0, Native.Text("t.pdf")) == null);
	}

	static string Info( DSearchResults* r, string name )
	{
		DString* s = Native.New<DString>();
		// Returns null when the named field is not found.
		return Module1.GetDocInfoItem(r, Native.Text(name), s) == 0 ? Module1.AsString(s) : null;
	}

	[Fact]
	public void ItemCacheFollowsTheCurrentItemAndResetsAfterChanges()
	{
		DSearchResults* r = Native.Results<DSearchResults>(), copy = Native.Results<DSearchResults>();
		// The load runs with 64 at offset 504 and a 64-byte block at offset 508.
		Native.SetInt(r, 504, 64);
		Native.SetInt(r, 508, (int)Module1.MemAlloc(64));
		Module1.SerializeFromXml(r, Native.Text(Xml));
		Assert.Equal("cat", Module1.AsString((DStringProperty*)((byte*)r + 452)));
		Assert.Equal(-1, Module1.GetCachedItemIndex(r));
		Assert.True(Module1.GetRequestFlagsPtr(r) == null);
		// Selecting item 1 fills the cache with the second Item's fields, and the flags pointer
		// now shows 3 from the XML.
		Assert.Equal(0, Module1.SelectItem(r, 1));
		Assert.Equal(new[] { 1, 3 }, new[] { Module1.GetCachedItemIndex(r), *Module1.GetRequestFlagsPtr(r) });
		Assert.Equal(new[] { "Bo", "k6" }, new[] { Info(r, "Author"), Info(r, "_key") });
		// Sorting drops the cache, and sorting by hit count puts docId 5, the item with two hits,
		// at index 1.
		Module1.SortSearchResults(r, Module1.SortByHitCount, null);
		Assert.True(Module1.GetRequestFlagsPtr(r) == null);
		Assert.Equal(0, Module1.LoadItem(r, 1));
		Assert.Equal(new[] { 5, 1 }, new[] { Native.Int(r, 48), Module1.GetCachedItemIndex(r) });
		// Field names must match exactly, so "_Author" and "Missing" give null.
		Assert.Equal(new[] { "Ann", "k5", null, null }, new[] { Info(r, "Author"), Info(r, "_key"), Info(r, "_Author"), Info(r, "Missing") });
		// An index out of range fails and clears the whole cache.
		Assert.Equal(-1, Module1.SelectItem(r, 3));
		Assert.True(Module1.GetCachedItemIndex(r) == -1 && Module1.GetRequestFlagsPtr(r) == null && Info(r, "Author") == null);
		Module1.LoadItem(r, 0);
		Module1.EnsureDocInfoParsed(r);
		Assert.Equal(new[] { 1, 4 }, new[] { (int)*((byte*)r + 517), Native.Int(r, 520) });
		Assert.Equal("cat", Module1.AsString(Module1.filterSpec(r)));
		Info(r, "_key");
		// Clearing resets the cached index and the bytes at 516 and 517 that EnsureDocInfoParsed
		// set.
		Module1.ClearHitLongPaths(r);
		Assert.Equal(new[] { -1, 0, 0 }, new[] { Module1.GetCachedItemIndex(r), *((byte*)r + 516), *((byte*)r + 517) });
		Module1.Assign(copy, r);
		// Doc 9 is added to r after the copy, and the copy still has two docs in sorted order and
		// no cached item.
		Module1.AddItems((dtsSearchResults*)r, X, 1, Ints(9));
		Module1.UpdateCounts((dtsSearchResults*)copy, 1);
		Assert.Equal(new[] { 2, -1, 6 }, new[] { Native.Int(copy, 12), Module1.GetCachedItemIndex(copy), DocId(copy, 0) });
	}

	static dtsSearchResultsItem* Item( string file, string title, int type )
	{
		dtsSearchResultsItem* item = Native.New<dtsSearchResultsItem>();
		// The item's file name goes at offset 8 (0 for none), its title at 12, the text "text" at
		// 16 and its type at 67.
		Native.SetInt(item, 8, file == null ? 0 : (int)Native.Text(file));
		Native.SetInt(item, 12, (int)Native.Text(title));
		Native.SetInt(item, 16, (int)Native.Text("text"));
		Native.SetInt(item, 67, type);
		return item;
	}

	static string Name( string file, string title, int type, int pdf, int html )
	{
		return Native.Str(Module1.DisplayName(Item(file, title, type), pdf, html));
	}

	static string Text( string title, int type, int pdf, int html )
	{
		return Native.Str(Module1.DisplayText(Item("f", title, type), pdf, html));
	}

	[Fact]
	public void ItemDisplayFollowsTypeAndTitleRules()
	{
		const string pdf = "C:\\d\\r.pdf";
		// Trace: a blank title, or one equal to the path ignoring case, gives the file's base
		// name. Type 227 shows the title only with the first flag, and 226 only with the second.
		// An archive path yields the part after the last "|", while "C:\d\a|b.txt" gives
		// "a|b.txt".
		Assert.Equal(new[] { "Annual", "r.pdf", "r.pdf", "r.pdf", "Annual", "r.pdf", "Annual", "b.txt", "a|b.txt" }, new[] {
			Name(pdf, "Annual", 0, 0, 0), Name(pdf, " ", 0, 0, 0), Name(pdf, "c:\\D\\R.PDF", 0, 1, 1),
			Name(pdf, "Annual", 227, 0, 1), Name(pdf, "Annual", 227, 1, 0), Name(pdf, "Annual", 226, 1, 0), Name(pdf, "Annual", 226, 0, 1),
			Name("C:\\d\\a.zip>in|b.txt", "", 0, 0, 0), Name("C:\\d\\a|b.txt", "", 0, 0, 0) });
		Assert.True(Module1.DisplayName(Item(null, "Annual", 0), 0, 0) == null);
		Assert.Equal("Annual", Native.Str(Module1.GetDisplayName(Item(pdf, "Annual", 227), 1, 0)));
		// DisplayText picks the title or the text at offset 16 under the same type and flag rules,
		// and a blank title gives the text.
		Assert.Equal(new[] { "Annual", "text", "Annual", "text", "text", "text" }, new[] {
			Text("Annual", 227, 0, 1), Text("Annual", 227, 1, 0), Text("Annual", 226, 1, 0), Text("Annual", 226, 0, 1), Text("Annual", 0, 0, 0), Text(" ", 227, 0, 0) });
		Assert.Equal(new[] { "Archive item", "Archive" }, new[] { Native.Str(Module1.FileTypeDetail(Item("a.zip|b", "", 212))), Native.Str(Module1.FileTypeDetail(Item("a.zip", "", 212))) });
		// The result is the part after the last / or \, so a trailing separator gives "" and empty
		// or null input gives null.
		Assert.Equal(new[] { "c.txt", "", "x", "ab" }, new[] { "C:\\a/b\\c.txt", "a/b/", "x", "ab" }.Select(s => Native.Str(Module1.FileNameBase(Native.Text(s)))));
		Assert.True(Module1.FileNameBase(Native.Text("")) == null && Module1.FileNameBase(null) == null);
		Assert.Equal(new[] { 1, 1, 1, 0, 0 }, new[] { Module1.IsBlank(null), Module1.IsBlank(Native.Text("")), Module1.IsBlank(Native.Text(" \t\n")), Module1.IsBlank(Native.Text(" a")), Module1.IsBlank(Native.Text("é")) });
		dtsSearchResultsItem* source = Item(pdf, "", 7), dest = Native.New<dtsSearchResultsItem>();
		Native.SetInt(source, 0, 100);
		// With a nonzero int at source offset 0 the int at 163 is not copied and dest offset 0
		// stays 0; with 0 there, 163 is copied.
		Native.SetInt(source, 163, 9);
		Module1.Copy(dest, source);
		Assert.Equal(new[] { 0, 7, 0 }, new[] { Native.Int(dest, 0), Native.Int(dest, 67), Native.Int(dest, 163) });
		Native.SetInt(source, 0, 0);
		Module1.Copy(dest, source);
		Assert.Equal(9, Native.Int(dest, 163));
	}
}
