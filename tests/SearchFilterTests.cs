/*
 * Tests the search filter through its handle in the first int. An empty filter has no handle and
 * cannot be written; adding an index creates one. Selections, copies, the set operations and a
 * write and read through a temporary file are then checked. A second test checks which index cache
 * handles are freed, using Status to read the option value 7 back from a handle.
 */
using System.IO;
using Xunit;

public unsafe class SearchFilterTests
{
	static dtsSearchFilter* F()
	{
		return Native.New<dtsSearchFilter>();
	}

	static int[] Items( dtsSearchFilter* f )
	{
		// The item block starts with the count, followed by the IDs, so the array is one longer
		// than the count: three items read back as 3, 1, 4, 9.
		int* p = (int*)Module1.GetItems(f, 0);
		int[] items = new int[p[0] + 1];
		for (int i = 0; i < items.Length; i++)
		{
			items[i] = p[i];
		}
		return items;
	}

	[Fact]
	public void SearchFilterSelectsCombinesCopiesAndStores()
	{
		string file = Path.GetTempFileName();
		dtsSearchFilter* a = F(), b = F(), c = F(), d = F(), e = F();
		Assert.Equal(0, Module1.HasHandle(a));
		Assert.False(Module1.IsValid(a));
		Assert.Equal(-1, Module1.Write(a, Native.Text(file)));
		Assert.Equal(0, Module1.AddIndexToFilter(a, Native.Text("X")));
		Assert.Equal(1, Module1.HasHandle(a));
		Assert.True(Module1.GetFilterHandle(a) != null);
		Module1.SelectItems(a, 0, 1, 5, 1);
		Module1.SelectItems(a, 0, 2, 3, 0);
		uint* ids = (uint*)Module1.MemAlloc(8);
		ids[0] = 9;
		ids[1] = 5;
		Module1.SetSelections(a, 0, ids, 2, 1);
		Module1.SetSelections(a, 0, ids + 1, 1, 0);
		Module1.SelectAll(a, 0);
		Module1.SelectItemsBySearch(a, 0, Native.New<dtsSearchJob>(), 1);
		Assert.Equal(new[] { 3, 1, 4, 9 }, Items(a));
		Assert.Equal("X", Native.Str(Module1.GetIndexPath(a, 0)));
		Module1.InitSearchFilter(b, a);
		Assert.Equal(1, Module1.EqualTo(b, a));
		Module1.SelectNone(b, 0);
		Assert.Equal(0, Module1.EqualTo(b, a));
		// b is now 4, 5, 6, so Or gives 1, 4, 5, 6, 9, AndNot gives 1, 9 and And gives 4.
		Module1.SelectItems(b, 0, 4, 6, 1);
		Module1.InitSearchFilter(c);
		Module1.Assign(c, a);
		Module1.Or(c, b);
		Module1.InitSearchFilter(d, a);
		Module1.AndNot(d, b);
		Module1.And(a, b);
		Assert.Equal(new[] { 5, 1, 4, 5, 6, 9 }, Items(c));
		Assert.Equal(new[] { 2, 1, 9 }, Items(d));
		Assert.Equal(new[] { 1, 4 }, Items(a));
		Assert.Equal(0, Module1.Write(d, Native.Text(file)));
		Module1.AddIndexToFilter(e, Native.Text("Y"));
		// The handle is saved so it can be put back after the failed read empties the field.
		int old = *(int*)e;
		Assert.Equal(0, Module1.Read(e, Native.Text(file)));
		Assert.Equal(1, Module1.EqualTo(e, d));
		Assert.Equal(-1, Module1.Read(e, Native.Text(file + ".missing")));
		Assert.Equal(0, Module1.HasHandle(e));
		*(int*)e = old;
		// The handle e held before the successful read no longer counts as valid.
		Assert.False(Module1.IsValid(e));
		Module1.FreeSearchFilter(a);
		Module1.DestroySearchFilter(b);
		Assert.Equal(0, *(int*)a + *(int*)b);
		File.Delete(file);
	}

	[Fact]
	public void IndexCacheFreesOnlyAnOwnedHandle()
	{
		dtsIndexCache* cache = Native.New<dtsIndexCache>();
		dtsIndexCacheOptions* options = Native.New<dtsIndexCacheOptions>();
		Native.SetInt(options, 4, 7);
		Module1.Init(cache);
		Assert.True(Module1.GetIndexListClone(cache) == null);
		Assert.False(Module1.CloseIndex(cache, Native.Text("*")));
		// Attach marks the cache as owning the handle, so Release below frees it and Status reads
		// 0.
		int handle = Attach(cache, 1, options);
		Assert.Equal("", Native.Str(Module1.GetIndexListClone(cache)));
		Assert.False(Module1.CloseIndex(cache, Native.Text("*")));
		Module1.Release(cache);
		Assert.True(Module1.GetCacheHandle(cache) == null);
		Assert.Equal(0, Status(cache, handle));
		// This handle is not owned, so Destroy clears the fields and the handle still reports 7.
		handle = Attach(cache, 0, options);
		Module1.Destroy(cache);
		Assert.Equal(0, *(byte*)cache + Native.Int(cache, 4));
		Assert.Equal(7, Status(cache, handle));
		*(byte*)cache = 1;
		// Status left the handle in the cache, so with the owner byte set this call frees it.
		Module1.Destroy(cache, 0);
		Assert.Equal(0, Status(cache, handle));
	}

	static int Attach( dtsIndexCache* cache, byte owns, dtsIndexCacheOptions* options )
	{
		*(byte*)cache = owns;
		Native.SetInt(cache, 4, (int)Module1.dtsIndexCache_Alloc());
		Module1.SetOptions(cache, options);
		Assert.Equal(7, Status(cache, Native.Int(cache, 4)));
		return Native.Int(cache, 4);
	}

	static int Status( dtsIndexCache* cache, int handle )
	{
		dtsIndexCacheStatus* status = Native.New<dtsIndexCacheStatus>();
		// The handle is written into the cache before the query, which changes the cache's handle
		// field as a side effect.
		Native.SetInt(cache, 4, handle);
		Module1.GetStatus(cache, status);
		return Native.Int(status, 4);
	}
}
