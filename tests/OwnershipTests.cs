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
		SetInt(r, 4, dtsSR_Alloc());
		SetInt(r, 8, 1);
		return r;
	}

	// 0 while the engine results handle lives, -1 once freed
	static int Live( int h )
	{
		dtsSearchResults* r = New<dtsSearchResults>();
		SetInt(r, 4, h);
		return cly(r, Text("i"), 0, null);
	}

	static dtsSearchFilter* Filter( uint n )
	{
		dtsSearchFilter* f = (dtsSearchFilter*)MemAlloc(n);
		AddIndexToFilter(f, Text("i"));
		return f;
	}

	[Fact]
	public void HoldersTakeReplaceReleaseAndFree()
	{
		fe* r = New<fe>();
		DSearchResults* a = Res(9008), b = Res(9024);
		int ha = Int(a, 4), hb = Int(b, 4);
		AssignSearchResults(r, a);
		Assert.True(ResetSearchResults(r, b) == b && GetSearchResults(r) == b && Owns(r) == 1);
		Assert.True(Live(ha) == -1 && MemAlloc(9008) == a);
		Assert.True(clf(r) == b && Int(r, 0) == 0 && Owns(r) == 0 && Live(hb) == 0);
		AssignSearchResults(r, b);
		DestroySearchResultsHolder(r);
		Assert.True(Live(hb) == -1 && MemAlloc(9024) == b && Int(r, 0) == 0);
		ff* f = New<ff>();
		dtsSearchFilter* s = Filter(9040);
		int hs = Int(s, 0);
		InitSearchFilterHolder(f, s);
		Assert.Equal(1, Owns(f));
		DestroySearchFilterHolder(f);
		Assert.Equal(-1, cjt((dtsSearchFilter*)&hs));
		Assert.True(MemAlloc(9040) == s && Int(f, 0) == 0);
		gd* g = New<gd>();
		DOptions* o = (DOptions*)MemAlloc(9056), o2 = (DOptions*)MemAlloc(9072);
		cip(g, o);
		cit(g, o2);
		Assert.True(MemAlloc(9056) == o && cir(g) == o2 && Owns(g) == 1);
		ciq(g);
		Assert.True(MemAlloc(9072) == o2 && cir(g) == null && Owns(g) == 0);
		fy* y = New<fy>();
		CJobStatus* st = (CJobStatus*)MemAlloc(9088), st2 = (CJobStatus*)MemAlloc(9104);
		Init(y, st);
		Assign(y, st2);
		Assert.True(MemAlloc(9088) == st && GetJobStatus(y) == st2);
		Destroy(y);
		Assert.True(MemAlloc(9104) == st2 && GetJobStatus(y) == null && Owns(y) == 0);
		bx* x = New<bx>();
		Wrap(x, (DInputStreamBase*)o);
		Assert.True(Int(x, 0) == (int)o && Owns(x) == 1);
		Negate(x);
		Assert.True(Int(x, 0) == 0 && Owns(x) == 0);
		DSearchResultsPtr* p = New<DSearchResultsPtr>();
		Assert.True(Init(p, a) == p && Int(p, 0) == (int)a && Owns(p) == 1);
		Init(p, null);
		Assert.Equal(0, Owns(p));
	}

	static void Kept( void* h, void* p, uint n )
	{
		Assert.True(Int(h, 0) == (int)p && Owns(h) == 1);
		Assert.True(MemAlloc(n) != p);
	}

	[Fact]
	public void HoldersHandedThePointerTheyHoldKeepItAliveAndOwned()
	{
		fe* r = New<fe>();
		DSearchResults* a = Res(9120);
		AssignSearchResults(r, a);
		AssignSearchResults(r, a);
		ResetSearchResults(r, a);
		Kept(r, a, 9120);
		Assert.Equal(0, Live(Int(a, 4)));
		ff* f = New<ff>();
		dtsSearchFilter* s = Filter(9136);
		InitSearchFilterHolder(f, s);
		ResetSearchFilter(f, s);
		Kept(f, s, 9136);
		Assert.Equal(1, cjt(s));
		gd* g = New<gd>();
		DOptions* o = (DOptions*)MemAlloc(9152);
		cip(g, o);
		cit(g, o);
		Kept(g, o, 9152);
		fy* y = New<fy>();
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
		int* p = (int*)MemAlloc(8);
		MemoryStream m = new MemoryStream();
		DataSource d = new DataSource();
		H h = new H();
		fr* r = (fr*)p;
		Init(r, m); Init(r + 1, r); Free(r);
		Assert.Equal(0, *p);
		Init(r); int k = *p; Assign(r, r + 1);
		Assert.True(GetStream(r) == m && GetStreamTarget(r + 1) == m && *p == k);
		fs* s = (fs*)p;
		Init(s, d); Init(s + 1, s); Free(s); Init(s); k = *p; Assign(s, s + 1);
		Assert.True(GetDataSource(s) == d && GetDataSourceTarget(s + 1) == d && *p == k);
		fu* u = (fu*)p;
		Init(u, h); Init(u + 1, u); Free(u); Init(u); k = *p; Assign(u, u + 1);
		Assert.True(GetStatusHandler(u) == h && GetStatusHandlerTarget(u + 1) == h && *p == k);
		ge* e = (ge*)p;
		cki(e, h); cki(e + 1, e); ckj(e); cki(e); k = *p; ckk(e, e + 1);
		Assert.True(ckl(e) == h && ckm(e + 1) == h && *p == k);
		gf* q = (gf*)p;
		cks(q, h); cks(q + 1, q); ckt(q); cks(q); k = *p; cku(q, q + 1);
		Assert.True(ckv(q) == h && ckw(q + 1) == h && *p == k);
		byte[] b = { 1 };
		fv* v = (fv*)p;
		Init(v, b); Init(v + 1); Assign(v + 1, v); Free(v);
		Assert.Same(b, GetBytes(v + 1));
		IndexProgressInfo i = new IndexProgressInfo();
		fw* w = (fw*)p;
		Init(w, i); Init(w + 1); Assign(w + 1, w); Free(w);
		Assert.Same(i, GetProgressInfo(w + 1));
		IndexFileInfo fi = new IndexFileInfo();
		fx* x = (fx*)p;
		Init(x, fi); Init(x + 1); Assign(x + 1, x); Free(x);
		Assert.Same(fi, GetFileInfo(x + 1));
		SearchResultsItem it = new SearchResultsItem();
		gg* n = (gg*)p;
		ckn(n); ckp(n, it);
		Assert.True(ckq(n) == it && ckr(n) == it);
		cko(n);
		Assert.Equal(0, *p);
	}
}
