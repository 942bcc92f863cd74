/*
 * Tests the holder types that own native objects from the library allocator, and the root slots
 * that keep managed objects reachable from native memory. A freed block is detected by allocating
 * the same odd size again and getting the same address back. A freed engine results handle is
 * detected through Live, where AddItems fails on it. Owns reads byte 4 of a holder, which the
 * tests expect to be 1 while it owns its pointer and 0 otherwise.
 */
using System.IO;
using evveVan.Engine;
using InternalApiIndexJob;
using Xunit;
using static Module1;
using static Native;

public unsafe class OwnershipTests
{
	static byte Owns( void* h ) => ((byte*)h)[4];

	// odd block sizes, so that a freed block comes back only to this test
	static DSearchResults* Res( uint n )
	{
		DSearchResults* r = (DSearchResults*)MemAlloc(n);
		// Offset 4 gets a fresh engine results handle and offset 8 is set to 1, as Native.Results
		// does, but the block size is the caller's.
		SetInt(r, 4, dtsSR_Alloc());
		SetInt(r, 8, 1);
		return r;
	}

	// 0 while the engine results handle lives, -1 once freed
	static int Live( int h )
	{
		// Wraps the bare handle at offset 4 of a new results object and calls AddItems with a
		// count of 0 and no ID array, so only the return code matters.
		dtsSearchResults* r = New<dtsSearchResults>();
		SetInt(r, 4, h);
		return AddItems(r, Text("i"), 0, null);
	}

	static dtsSearchFilter* Filter( uint n )
	{
		dtsSearchFilter* f = (dtsSearchFilter*)MemAlloc(n);
		// Adding an index gives the filter a handle in its first int, which the first test reads
		// before the filter is destroyed.
		AddIndexToFilter(f, Text("i"));
		return f;
	}

	[Fact]
	public void HoldersTakeReplaceReleaseAndFree()
	{
		SearchResultsHolder* r = New<SearchResultsHolder>();
		DSearchResults* a = Res(9008), b = Res(9024);
		int ha = Int(a, 4), hb = Int(b, 4);
		AssignSearchResults(r, a);
		// ResetSearchResults hands back the new pointer and takes ownership of it.
		Assert.True(ResetSearchResults(r, b) == b && GetSearchResults(r) == b && Owns(r) == 1);
		// Replacing a freed the old wrapper: its engine handle is gone, and allocating 9008 bytes
		// returns a's address again.
		Assert.True(Live(ha) == -1 && MemAlloc(9008) == a);
		// Detaching returns b, clears the pointer slot and the ownership flag, and leaves b's
		// engine handle alive.
		Assert.True(DetachSearchResults(r) == b && Int(r, 0) == 0 && Owns(r) == 0 && Live(hb) == 0);
		AssignSearchResults(r, b);
		DestroySearchResultsHolder(r);
		Assert.True(Live(hb) == -1 && MemAlloc(9024) == b && Int(r, 0) == 0);
		SearchFilterHolder* f = New<SearchFilterHolder>();
		dtsSearchFilter* s = Filter(9040);
		int hs = Int(s, 0);
		InitSearchFilterHolder(f, s);
		Assert.Equal(1, Owns(f));
		DestroySearchFilterHolder(f);
		Assert.Equal(-1, GetIndexCount((dtsSearchFilter*)&hs));
		Assert.True(MemAlloc(9040) == s && Int(f, 0) == 0);
		OptionsHolder* g = New<OptionsHolder>();
		DOptions* o = (DOptions*)MemAlloc(9056), o2 = (DOptions*)MemAlloc(9072);
		InitOptionsHolder(g, o);
		ResetOptions(g, o2);
		// Replacing the options freed o, while the holder keeps o2 and owns it.
		Assert.True(MemAlloc(9056) == o && GetOptions(g) == o2 && Owns(g) == 1);
		DestroyOptionsHolder(g);
		Assert.True(MemAlloc(9072) == o2 && GetOptions(g) == null && Owns(g) == 0);
		JobStatusHolder* y = New<JobStatusHolder>();
		CJobStatus* st = (CJobStatus*)MemAlloc(9088), st2 = (CJobStatus*)MemAlloc(9104);
		Init(y, st);
		Assign(y, st2);
		Assert.True(MemAlloc(9088) == st && GetJobStatus(y) == st2);
		Destroy(y);
		Assert.True(MemAlloc(9104) == st2 && GetJobStatus(y) == null && Owns(y) == 0);
		InputStreamHolder* x = New<InputStreamHolder>();
		Wrap(x, (DInputStreamBase*)o);
		// o is the block just reallocated at 9056, so here it is only an address to wrap.
		Assert.True(Int(x, 0) == (int)o && Owns(x) == 1);
		Negate(x);
		Assert.True(Int(x, 0) == 0 && Owns(x) == 0);
		DSearchResultsPtr* p = New<DSearchResultsPtr>();
		// Init returns the holder itself, and passing null afterwards clears the ownership flag.
		Assert.True(Init(p, a) == p && Int(p, 0) == (int)a && Owns(p) == 1);
		Init(p, null);
		Assert.Equal(0, Owns(p));
	}

	static void Kept( void* h, void* p, uint n )
	{
		// Still holding p and owning it, and a new allocation of p's size lands elsewhere, so p
		// was not freed.
		Assert.True(Int(h, 0) == (int)p && Owns(h) == 1);
		Assert.True(MemAlloc(n) != p);
	}

	[Fact]
	public void HoldersHandedThePointerTheyHoldKeepItAliveAndOwned()
	{
		SearchResultsHolder* r = New<SearchResultsHolder>();
		DSearchResults* a = Res(9120);
		// Each call below hands the holder the pointer it already holds; none of them may free it.
		AssignSearchResults(r, a);
		AssignSearchResults(r, a);
		ResetSearchResults(r, a);
		Kept(r, a, 9120);
		Assert.Equal(0, Live(Int(a, 4)));
		SearchFilterHolder* f = New<SearchFilterHolder>();
		dtsSearchFilter* s = Filter(9136);
		InitSearchFilterHolder(f, s);
		ResetSearchFilter(f, s);
		Kept(f, s, 9136);
		Assert.Equal(1, GetIndexCount(s));
		OptionsHolder* g = New<OptionsHolder>();
		DOptions* o = (DOptions*)MemAlloc(9152);
		InitOptionsHolder(g, o);
		ResetOptions(g, o);
		Kept(g, o, 9152);
		JobStatusHolder* y = New<JobStatusHolder>();
		CJobStatus* st = (CJobStatus*)MemAlloc(9168);
		Init(y, st);
		Assign(y, st);
		Kept(y, st, 9168);
	}

	class H : IIndexStatusHandler, ISearchStatusHandler, ISearchStatusHandler2
	{
		public void OnProgressUpdate( IndexProgressInfo i ) { }
		public void OnFound( SearchResultsItem i ) { }
		public void OnSearchingFile( string f ) { }
		public void OnSearchingIndex( string p ) { }
	}

	// a copy outlives its freed source; Assign keeps the target's handle
	[Fact]
	public void SlotCopiesHoldTheirOwnHandleAndAssignChangesOnlyTheTarget()
	{
		// Eight bytes give two adjacent 4-byte slots, so r and r + 1 index the first and second
		// slot.
		int* p = (int*)MemAlloc(8);
		MemoryStream m = new MemoryStream();
		DataSource d = new DataSource();
		H h = new H();
		StreamRoot* r = (StreamRoot*)p;
		// The copy in the second slot must keep the stream after the first is freed, and Free
		// writes 0 into the first slot.
		Init(r, m); Init(r + 1, r); Free(r);
		Assert.Equal(0, *p);
		// k is the new handle in slot 0, and after Assign the slot shows the second slot's object
		// while its handle stays k.
		Init(r); int k = *p; Assign(r, r + 1);
		Assert.True(GetStream(r) == m && GetStreamTarget(r + 1) == m && *p == k);
		DataSourceRoot* s = (DataSourceRoot*)p;
		Init(s, d); Init(s + 1, s); Free(s); Init(s); k = *p; Assign(s, s + 1);
		Assert.True(GetDataSource(s) == d && GetDataSourceTarget(s + 1) == d && *p == k);
		IndexStatusHandlerRoot* u = (IndexStatusHandlerRoot*)p;
		Init(u, h); Init(u + 1, u); Free(u); Init(u); k = *p; Assign(u, u + 1);
		Assert.True(GetStatusHandler(u) == h && GetStatusHandlerTarget(u + 1) == h && *p == k);
		SearchStatusHandlerRoot* e = (SearchStatusHandlerRoot*)p;
		Init(e, h); Init(e + 1, e); Free(e); Init(e); k = *p; Assign(e, e + 1);
		Assert.True(GetSearchStatusHandler(e) == h && GetSearchStatusHandlerTarget(e + 1) == h && *p == k);
		SearchStatusHandler2Root* q = (SearchStatusHandler2Root*)p;
		Init(q, h); Init(q + 1, q); Free(q); Init(q); k = *p; Assign(q, q + 1);
		Assert.True(GetSearchStatusHandler2(q) == h && GetSearchStatusHandler2Target(q + 1) == h && *p == k);
		byte[] b = { 1 };
		ByteArrayRoot* v = (ByteArrayRoot*)p;
		// Here the copy goes the other way: an empty second slot is assigned from the first before
		// the first is freed.
		Init(v, b); Init(v + 1); Assign(v + 1, v); Free(v);
		Assert.Same(b, GetBytes(v + 1));
		IndexProgressInfo i = new IndexProgressInfo();
		IndexProgressInfoRoot* w = (IndexProgressInfoRoot*)p;
		Init(w, i); Init(w + 1); Assign(w + 1, w); Free(w);
		Assert.Same(i, GetProgressInfo(w + 1));
		IndexFileInfo fi = new IndexFileInfo();
		IndexFileInfoRoot* x = (IndexFileInfoRoot*)p;
		Init(x, fi); Init(x + 1); Assign(x + 1, x); Free(x);
		Assert.Same(fi, GetFileInfo(x + 1));
		SearchResultsItem it = new SearchResultsItem();
		SearchResultsItemRoot* n = (SearchResultsItemRoot*)p;
		// This slot takes the managed object directly, and its plain and target getters both
		// return it.
		Init(n); Assign(n, it);
		Assert.True(GetResultsItem(n) == it && GetResultsItemTarget(n) == it);
		Free(n);
		Assert.Equal(0, *p);
	}
}
