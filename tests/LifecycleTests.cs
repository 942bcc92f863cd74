/*
 * Checks lifetime rules and small native helpers used across the wrapper, reading raw fields by
 * offset. Many checks tell whether memory was released by asking MemAlloc for the same size again.
 * Getting the same pointer back means the block was freed, and a different pointer means it was
 * kept. The logging test turns on the shared gfLoggingEnabled flag and resets it in finally so
 * later tests see it off.
 */
using System.Linq;
using System.Threading;
using evveVan.Engine;
using InternalApiIndexJob;
using Xunit;
using static Module1;
using static Native;

public unsafe class LifecycleTests
{
	class Probe : DisposableObject
	{
		public string Log = "";
		protected override void DisposeManagedItems() { Log += "M"; }
		protected override void DisposeUnmanagedItems() { Log += "U"; }
		/// <summary>
		/// Fin calls Dispose(false), the path a finalizer takes.
		/// </summary>
		public void Fin() { Dispose(false); }
	}

	[Fact]
	public void DisposeRunsManagedThenUnmanagedOnceAndFinalizationOnlyUnmanaged()
	{
		Probe a = new Probe(), b = new Probe();
		a.Dispose();
		a.Dispose();
		b.Fin();
		b.Fin();
		Assert.Equal("MU", a.Log);
		Assert.Equal("U", b.Log);
		b.Dispose();
		// Disposing after finalization still runs the managed part once but does not run the
		// unmanaged part again.
		Assert.Equal("UM", b.Log);
	}

	[Fact]
	public void JobThreadsAndState()
	{
		DJobThread* t = New<DJobThread>();
		DJobBase* j = New<DJobBase>();
		Assert.True(Init(t, j) == t && ThreadFromPointer(t) == t && Int(t, 12) == (int)j);
		SetInt(t, 8, 5);
		Destroy(t);
		// Destroy clears the tag so ThreadFromPointer no longer recognises the thread, and it
		// zeroes offset 8.
		Assert.True(ThreadFromPointer(t) == null && Int(t, 8) == 0);
		SetInt(j, 96, 1);
		Assert.Equal(1, IsRunning(j));
		SetFinished(j, 7);
		// SetFinished clears the running word at 96, sets 100 to 1 and stores the result 7 at 92.
		Assert.True(IsRunning(j) == 0 && Int(j, 100) == 1 && Int(j, 92) == 7);
		SetParent(j, (DJobBase*)t);
		Assert.True(Int(j, 120) == (int)t && DefaultCallbackResult() == 1);
		int at = (int)t, after = 0;
		Thread th = new Thread(() => { EndThread((DJobThread*)at); after = 1; });
		th.Start();
		th.Join();
		// EndThread ends the calling thread, so the assignment after it never runs; the bytes at
		// offsets 4 and 5 both end up as 1.
		Assert.True(after == 0 && *(short*)((byte*)t + 4) == 0x101);
	}

	[Fact]
	public void ErrorInfoCountsFailsClearsAndDestroys()
	{
		DJobBase* j = New<DJobBase>();
		dtsErrorInfo* e = GetErrorInfoPointer(j);
		// The error info is embedded at offset 8 of the job rather than allocated separately.
		Assert.True(e == GetErrorInfo(j) && (byte*)e == (byte*)j + 8);
		SetInt(e, 36, 3);
		SetInt(e, 44, 9);
		Assert.True(GetCount(e) == 3 && Failed(e) == 1);
		Init(e);
		Assert.True(GetCount(e) == 0 && Failed(e) == 0);
		void* x = MemAlloc(9200);
		SetInt(e, 24, (int)x);
		Clear(e);
		// Clear frees the 9200-byte buffer held at offset 24, so the next request for that size
		// returns the same block.
		Assert.True(MemAlloc(9200) == x);
		dtsErrorInfo* h = (dtsErrorInfo*)MemAlloc(9216);
		Destroy(h, 0);
		Assert.True(MemAlloc(9216) != h);
		Destroy(h, 1);
		// The second argument decides whether Destroy frees the object itself: 0 keeps it and 1
		// releases it.
		Assert.True(MemAlloc(9216) == h);
	}

	[Fact]
	public void RetrievedFileTableAllocGuardsOverflowAndClears()
	{
		dtsRetrievedFileTable* t = New<dtsRetrievedFileTable>();
		SetInt(t, 12, 4);
		Init(t);
		Assert.Equal(0, Int(t, 12));
		Alloc(t, 11);
		int rec = Int(t, 0);
		// Alloc with 11 sets the record buffer at offset 0, a second buffer at 4 and the count at
		// 8.
		Assert.True(rec != 0 && Int(t, 4) != 0 && Int(t, 8) == 11);
		// 5402475 * 795 wraps to 330 bytes
		Alloc(t, 5402475);
		// 11 records of 795 bytes made 8745 bytes, so getting rec back shows the old buffer was
		// freed, and the record pointer is left at 0.
		Assert.True(MemAlloc(8745) == (void*)rec && Int(t, 0) == 0 && Int(t, 4) != 0 && Int(t, 8) == 5402475);
		// 0x40000000 * 4 wraps to 0 bytes
		Alloc(t, 0x40000000);
		Assert.True(Int(t, 0) == 0 && Int(t, 4) == 0);
		Alloc(t, 2);
		Clear(t);
		Assert.True(Int(t, 0) == 0 && Int(t, 4) == 0 && Int(t, 8) == 0);
		dtsMapHitsJob* m = New<dtsMapHitsJob>();
		SetInt(m, 40, (int)MemAlloc(4));
		SetInt(m, 44, 3);
		Clear(m);
		// Clear on the map-hits job zeroes both its buffer pointer at 40 and the count at 44.
		Assert.True(Int(m, 40) == 0 && Int(m, 44) == 0);
		dtsHitLocation* l = New<dtsHitLocation>();
		SetInt(l, 12, 5);
		Assert.True(Init(l) == l && Int(l, 12) == 0);
	}

	[Fact]
	public void JobOptionsCreateReadBackAndFree()
	{
		dtsJobOptions* a = New<dtsJobOptions>();
		dtsOptions* o = New<dtsOptions>(), back = New<dtsOptions>(), none = New<dtsOptions>();
		SetInt(o, 8, 77);
		Create(a, o);
		int old = Int(a, 0);
		Create(a, o);
		// A second Create replaces the first options, so a handle saved from the first call reads
		// back nothing.
		GetOptions(a, back);
		GetOptions((dtsJobOptions*)&old, none);
		Assert.True(Int(back, 8) == 77 && Int(none, 8) == 0);
		Free(a);
		GetOptions(a, none);
		// Free zeroes the handle, and reading through it afterwards leaves the output empty.
		Assert.True(Int(a, 0) == 0 && Int(none, 8) == 0);
		DOptions* d = New<DOptions>();
		SetFlags(d, 6);
		Assert.True(GetFlags(d) == 6 && Int(d, 264) == 6);
	}

	[Fact]
	public void WordListBuilderGivesEmptyWordsAndFrees()
	{
		dtsWordListBuilder* w = (dtsWordListBuilder*)MemAlloc(9232), k = (dtsWordListBuilder*)MemAlloc(9248);
		SetInt(w, 0, dtsWLB_Alloc());
		SetFlags(w, 1);
		sbyte* buf = Text("abc");
		int count = 5, docs = 5;
		GetWord(w, 0, buf, 4, &count, &docs);
		// An empty builder yields an empty word and zero counts.
		Assert.True(Str(buf) == "" && count == 0 && docs == 0);
		buf[0] = 65;
		GetField(w, 0, buf, 4);
		Assert.Equal("", Str(buf));
		// Destroy returns its argument either way, and only a second argument of 1 frees the
		// block.
		Assert.True(Destroy(k, 0) == k && Destroy(w, 1) == w && MemAlloc(9248) != k && MemAlloc(9232) == w);
	}

	[Fact]
	public void DebugLogWritesOnlyWhenEnabledAndNotBlank()
	{
		int n = EngineLogLines.Count;
		debugLog(Text("off"));
		gfLoggingEnabled = 1;
		try
		{
			debugLog(Text(" \t"));
			debugLog(null);
			// Blank text and null are skipped, so only this line is added.
			debugLog(Text("h2 on"));
		}
		finally
		{
			// The flag is shared by every test, so it returns to 0 even if a call throws.
			gfLoggingEnabled = 0;
		}
		Assert.Equal(new[] { "h2 on" }, EngineLogLines.Skip(n));
	}

	static void Put( void* p, int at, string s )
	{
		for (int i = 0; i < s.Length; i++)
		{
			((byte*)p)[at + i] = (byte)s[i];
		}
	}

	[Fact]
	public void CrashHandlerIndexInfoAndExceptionCopies()
	{
		dtsCrashHandlerInfo* c = New<dtsCrashHandlerInfo>();
		DCrashHandlerInfo* d = New<DCrashHandlerInfo>();
		Put(c, 92, "inner");
		SetInt(c, 40, 1234);
		SetInt(c, 348, (int)Text(" "));
		SetInt(c, 352, (int)Text("msg"));
		Assert.True(Assign(d, c) == d && Int(d, 40) == 1234);
		// Because the name at 348 is blank, the inline name at 92 is used instead, and the message
		// is copied to 412.
		Assert.True(Str((void*)Int(d, 380)) == "inner" && Str((void*)Int(d, 412)) == "msg");
		SetInt(c, 348, (int)Text("name"));
		CopyFrom(d, c);
		// Once 348 holds text, that text takes the place of the inline name.
		Assert.Equal("name", Str((void*)Int(d, 380)));
		DIndexInfo* a = New<DIndexInfo>(), b = New<DIndexInfo>();
		SetInt(b, 4, 100);
		SetInt(b, 8, 5);
		Put(b, 28, "idx");
		Put(b, 96, new string('y', 40));
		AssignString((DStringProperty*)((byte*)b + 456), Text("p"));
		CopyFrom(a, b);
		// CopyFrom writes 452 at offset 4 instead of the source's 100, copies offset 8 and the
		// name, and cuts the 40-character text at 96 down to 31.
		Assert.True(Int(a, 4) == 452 && Int(a, 8) == 5 && Str((byte*)a + 28) == "idx");
		Assert.True(Str((byte*)a + 96) == new string('y', 31) && AsString((DStringProperty*)((byte*)a + 456)) == "p");
		DFileException* x = New<DFileException>(), y = New<DFileException>(), z = New<DFileException>();
		SetInt(x, 4, 7);
		Put(x, 8, "err");
		Assert.True(op_Assign(y, x) == y && Int(y, 4) == 7 && Str((byte*)y + 8) == "err");
		CopyFrom(z, x);
		Assert.True(Int(z, 4) == 7 && Str((byte*)z + 8) == "err");
		int* p = (int*)MemAlloc(32);
		p[0] = 3;
		p[1] = 4;
		// The exception_ptr assignment copies both words, while the handler assignment copies only
		// the first.
		Assert.True(op_Assign((std._Exception_ptr*)(p + 2), (std._Exception_ptr*)p) == p + 2 && p[3] == 4);
		Assert.True(op_Assign((DAllocHandler*)(p + 4), (DAllocHandler*)p) == p + 4 && p[4] == 3);
		p[0] = 9;
		CopyFrom((DAllocHandler*)(p + 4), (DAllocHandler*)p);
		Adopt((std._Iterator_base12*)(p + 5), (std._Container_base12*)p);
		Adopt((std._Iterator_base12*)(p + 5), null);
		// Adopt with a container stores the container's first word, and with null it keeps the
		// earlier value, 9.
		Assert.True(p[4] == 9 && p[5] == 9);
		Assert.True(op_Assign((std.hd*)p, null) == p && op_Assign((std.ie*)p, null) == p && op_Assign((std.ik*)p, null) == p);
	}

	[Fact]
	public void CriticalSectionsAppendIfSetAndDataSourceHolder()
	{
		DCriticalSection* cs = New<DCriticalSection>();
		SearchJobStatus* js = New<SearchJobStatus>();
		Assert.True(Init(cs) == cs && Int(cs, 0) != 0);
		Init((DCriticalSection*)js);
		Destroy(cs);
		Destroy(js);
		// Init stores a nonzero handle at offset 0 and Destroy zeroes it; the search job status
		// goes through the same path via its leading critical section.
		Assert.True(Int(cs, 0) == 0 && Int(js, 0) == 0);
		CNetDataSource* n = New<CNetDataSource>();
		CApiIndexJobForNet* j = New<CApiIndexJobForNet>();
		DString* d = New<DString>();
		Assign((DString*)((byte*)n + 228), Text("ab"));
		Assign((DString*)((byte*)j + 4984), Text("cd"));
		// AppendIfSet appends nothing and returns false until the flag byte, at 226 or 4982, is
		// set.
		Assert.False(AppendIfSet(n, d) || AppendIfSet(j, d));
		((byte*)n)[226] = 1;
		((byte*)j)[4982] = 1;
		// Each call appends its own string, so d ends up as abcd.
		Assert.True(AppendIfSet(n, d) && AppendIfSet(j, d) && AsString(d) == "abcd");
		CInputStreamMaker* m = New<CInputStreamMaker>();
		SetInt(m, 1784, 44);
		Assert.True(GetInfo(m) == (void*)44);
		DataSourceHolder* h = New<DataSourceHolder>();
		DDataSourceBase* s = New<DDataSourceBase>();
		// A non-null source sets the byte at offset 4, while clearing the holder or passing null
		// leaves that byte at 0.
		Assert.True(InitDataSourceHolder(h, s) == h && GetDataSource(h) == s && ((byte*)h)[4] == 1);
		Assert.False(IsDataSourceEmpty(h) || IsDataSourceMissing(h));
		ClearDataSourceHolder(h);
		Assert.True(IsDataSourceEmpty(h) && IsDataSourceMissing(h) && ((byte*)h)[4] == 0);
		InitDataSourceHolder(h, null);
		Assert.Equal(0, ((byte*)h)[4]);
	}
}
