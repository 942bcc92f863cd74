/*
 * Reads and writes fields of native job, options, filter, results and array structures at fixed
 * byte offsets. Filter, results, job-option and word-list calls are forwarded to the dtsSF_,
 * dtsSR_, dtsJO_ and dtsWLB_ functions, using the native handle each structure keeps in one 32-bit
 * slot. Managed callbacks are held in GCHandle slots: Init allocates the handle, Assign changes
 * its target, the getters read Target, and Free releases it, so a slot must be initialised before
 * any other call on it. The NetSearchJob callbacks reach the status handler through the slot at
 * +4064 and send each found item through the slot at +4068. The results wrappers cache counts and
 * flags behind the flag at +24, and calls that change the result set either refresh that cache or
 * clear the flag.
 */
using System;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;
using evveVan.Engine;
internal partial class Module1
{
	/// <summary>
	/// Any non-zero v is stored as 1, so v = 5 and v = -1 both write 1, and only v = 0 writes 0.
	/// cib does the same at +1146.
	/// </summary>
	internal static unsafe void cia(DIndexJob* a, int v)
	{
		*(short*)((byte*)a + 1148) = (short)(v == 0 ? 0 : 1);
	}
	internal static unsafe void cib(DIndexJob* a, int v)
	{
		*(short*)((byte*)a + 1146) = (short)(v == 0 ? 0 : 1);
	}
	internal static unsafe void cic(DIndexJob* a, int v)
	{
		*(int*)((byte*)a + 3260) = v;
	}
	/// <summary>
	/// The field read depends on the int at +4. When it equals 7 the value comes from +140, and for
	/// every other value it comes from +20.
	/// </summary>
	internal static unsafe int cij(dtsIndexProgressInfo* a)
	{
		if (*(int*)((byte*)a + 4) == 7)
		{
			return *(int*)((byte*)a + 140);
		}
		return *(int*)((byte*)a + 20);
	}
	internal static unsafe void Destroy(DCriticalSection* a)
	{
		DeleteCriticalSection((_RTL_CRITICAL_SECTION*)a);
	}
	/// <summary>
	/// The critical section must be initialised here before use, and released with
	/// Destroy(DCriticalSection*).
	/// </summary>
	internal static unsafe DCriticalSection* Init(DCriticalSection* a)
	{
		// Returning a lets the caller initialise the section and pass the same pointer on in one
		// expression.
		InitializeCriticalSection((_RTL_CRITICAL_SECTION*)a);
		return a;
	}
	internal static unsafe void cim(DListIndexJob* a, int v)
	{
		*(int*)((byte*)a + 288) = v;
	}
	internal static unsafe void cin(DListIndexJob* a, int v)
	{
		*(int*)((byte*)a + 292) = v;
	}
	internal static unsafe dtsErrorInfo* GetErrorInfoPointer(DJobBase* a)
	{
		return (dtsErrorInfo*)((byte*)a + 8);
	}
	/// <summary>
	/// The holder keeps the pointer as a 32-bit int at +0 and an ownership byte at +4. A null p
	/// leaves the byte at 0, so DestroyOptionsHolder has nothing to delete.
	/// </summary>
	internal static unsafe OptionsHolder* InitOptionsHolder(OptionsHolder* a, DOptions* p)
	{
		*(sbyte*)((byte*)a + 4) = 0;
		*(int*)a = (int)p;
		*(sbyte*)((byte*)a + 4) = (sbyte)(p == null ? 0 : 1);
		return a;
	}
	internal static unsafe void DestroyOptionsHolder(OptionsHolder* a)
	{
		// Options are destroyed and deleted only when the ownership byte is set. The slot is
		// zeroed before DestroyOptions runs, so the holder never points at memory that is being
		// released.
		if (*(byte*)((byte*)a + 4) != 0)
		{
			DOptions* options = (DOptions*)*(int*)a;
			*(int*)a = 0;
			if (options != null)
			{
				DestroyOptions(options);
				delete((void*)options);
			}
		}
		*(int*)a = 0;
		*(sbyte*)((byte*)a + 4) = 0;
	}
	/// <summary>
	/// This returns the stored pointer whether or not the holder owns it.
	/// </summary>
	internal static unsafe DOptions* GetOptions(OptionsHolder* a)
	{
		return (DOptions*)*(int*)a;
	}
	/// <summary>
	/// This runs the same steps as DestroyOptionsHolder: it releases owned options, then clears
	/// both the pointer and the ownership byte.
	/// </summary>
	internal static unsafe void FinalizeOptionsHolder(OptionsHolder* a)
	{
		if (*(byte*)((byte*)a + 4) != 0)
		{
			DOptions* options = (DOptions*)*(int*)a;
			*(int*)a = 0;
			if (options != null)
			{
				DestroyOptions(options);
				delete((void*)options);
			}
		}
		*(int*)a = 0;
		*(sbyte*)((byte*)a + 4) = 0;
	}
	/// <summary>
	/// The previously owned options are released before p is adopted. Passing the same pointer that
	/// is already held changes nothing.
	/// </summary>
	internal static unsafe DOptions* ResetOptions(OptionsHolder* a, DOptions* p)
	{
		// Without this check, an owned p would be destroyed and deleted and then stored again as
		// the live pointer.
		if (p == (DOptions*)*(int*)a)
		{
			return p;
		}
		// A pointer that is held but not owned is simply dropped here. Afterwards p is adopted,
		// and the holder owns it exactly when p is non-null.
		if (*(byte*)((byte*)a + 4) != 0)
		{
			DOptions* options = (DOptions*)*(int*)a;
			*(int*)a = 0;
			if (options != null)
			{
				DestroyOptions(options);
				delete((void*)options);
			}
		}
		*(sbyte*)((byte*)a + 4) = 0;
		*(int*)a = (int)p;
		*(sbyte*)((byte*)a + 4) = (sbyte)(p == null ? 0 : 1);
		return p;
	}
	/// <summary>
	/// Both the pointer and the ownership byte are zeroed without calling DestroyOptions or delete,
	/// so the options object outlives the holder.
	/// </summary>
	internal static unsafe void ClearOptionsHolder(OptionsHolder* a)
	{
		*(sbyte*)((byte*)a + 4) = 0;
		*(int*)a = 0;
	}
	/// <summary>
	/// In the array layout, +0 is the size that SwapInPendingBuffer writes, +4 is the count, +8 is
	/// the active buffer and +20 is the staged buffer.
	/// </summary>
	internal static unsafe uint* GetData(UIntArray* a)
	{
		return (uint*)*(int*)((byte*)a + 8);
	}
	internal static unsafe int GetArrayCount(UIntArray* a)
	{
		return *(int*)((byte*)a + 4);
	}
	/// <summary>
	/// Size, count, buffer, the field at +16, the staged slot and the byte at +24 are all zeroed
	/// before AllocBuffer runs.
	/// </summary>
	internal static unsafe UIntArray* InitArray(UIntArray* a, int aSize)
	{
		*(int*)a = 0;
		*(int*)((byte*)a + 4) = 0;
		*(int*)((byte*)a + 8) = 0;
		*(int*)((byte*)a + 16) = 0;
		*(int*)((byte*)a + 20) = 0;
		*(sbyte*)((byte*)a + 24) = 0;
		// Sizes below 1 are raised to 1, so aSize = 0 or aSize = -5 both allocate a buffer of size
		// 1.
		if (aSize < 1)
		{
			aSize = 1;
		}
		AllocBuffer(a, aSize);
		return a;
	}
	/// <summary>
	/// The buffer is freed and size and count are reset, which leaves an empty array whose staged
	/// slot at +20 is untouched.
	/// </summary>
	internal static unsafe void ClearArray(UIntArray* a)
	{
		uint buffer = (uint)*(int*)((byte*)a + 8);
		if (buffer != 0u)
		{
			DeleteArray(buffer);
			*(int*)((byte*)a + 8) = 0;
		}
		*(int*)a = 0;
		*(int*)((byte*)a + 4) = 0;
	}
	/// <summary>
	/// Unlike ClearArray, this frees only the buffer and leaves the size at +0 and the count at +4
	/// with their old values.
	/// </summary>
	internal static unsafe void FreeArrayBuffer(UIntArray* a)
	{
		uint buffer = (uint)*(int*)((byte*)a + 8);
		if (buffer != 0u)
		{
			DeleteArray(buffer);
			*(int*)((byte*)a + 8) = 0;
		}
	}
	/// <summary>
	/// The current buffer at +8 is released first. The pending pointer that SetPendingBuffer stored
	/// at +20 then becomes the active buffer. The pending slot is cleared so the same memory is
	/// never adopted twice, and aSize is recorded as the new size.
	/// </summary>
	internal static unsafe void SwapInPendingBuffer(UIntArray* a, int aSize)
	{
		// If nothing was staged, +20 holds 0, so the active buffer becomes zero while +0 still
		// records aSize.
		uint buffer = (uint)*(int*)((byte*)a + 8);
		if (buffer != 0u)
		{
			DeleteArray(buffer);
			*(int*)((byte*)a + 8) = 0;
		}
		*(int*)((byte*)a + 8) = *(int*)((byte*)a + 20);
		*(int*)((byte*)a + 20) = 0;
		*(int*)a = aSize;
	}
	/// <summary>
	/// This only stages the pointer. It takes effect when SwapInPendingBuffer runs.
	/// </summary>
	internal static unsafe void SetPendingBuffer(UIntArray* a, uint* t)
	{
		*(int*)((byte*)a + 20) = (int)t;
	}
	/// <summary>
	/// GetIndexPath and GetItems pass the handle at +0 straight to the native call without the zero
	/// check that the selection methods make.
	/// </summary>
	internal static unsafe void* GetIndexPath(dtsSearchFilter* a, int iIndex)
	{
		return dtsSF_GetIndexPath(*(int*)a, iIndex);
	}
	internal static unsafe void* GetItems(dtsSearchFilter* a, int iIndex)
	{
		return dtsSF_GetItems(*(int*)a, iIndex);
	}
	/// <summary>
	/// With no handle this returns -1 and writes nothing. Otherwise the native result is returned.
	/// </summary>
	internal static unsafe int Write(dtsSearchFilter* a, sbyte* name)
	{
		uint filter = (uint)*(int*)a;
		if (filter != 0u)
		{
			return dtsSF_Write(filter, name);
		}
		return -1;
	}
	/// <summary>
	/// The old filter is freed first, and its slot is zeroed before dtsSF_Free so it never holds a
	/// freed handle. The method returns 0 on success. When dtsSF_Read returns null it returns -1,
	/// and the slot is left at 0.
	/// </summary>
	internal static unsafe int Read(dtsSearchFilter* a, sbyte* name)
	{
		uint filter = (uint)*(int*)a;
		if (filter != 0u)
		{
			uint oldFilter = filter;
			*(int*)a = 0;
			dtsSF_Free(oldFilter);
		}
		void* newFilter = dtsSF_Read(name);
		*(int*)a = (int)newFilter;
		int result = newFilter == null ? -1 : 0;
		return result;
	}
	/// <summary>
	/// EqualTo, Or, AndNot and And pass both handles to the native call and do not check either one
	/// for zero.
	/// </summary>
	internal static unsafe int EqualTo(dtsSearchFilter* a, dtsSearchFilter* other)
	{
		return dtsSF_Equals(*(int*)a, *(int*)other);
	}
	internal static unsafe void Or(dtsSearchFilter* a, dtsSearchFilter* other)
	{
		dtsSF_Or(*(int*)a, *(int*)other);
	}
	internal static unsafe void AndNot(dtsSearchFilter* a, dtsSearchFilter* other)
	{
		dtsSF_AndNot(*(int*)a, *(int*)other);
	}
	internal static unsafe void And(dtsSearchFilter* a, dtsSearchFilter* other)
	{
		dtsSF_And(*(int*)a, *(int*)other);
	}
	/// <summary>
	/// This returns the address of the search job embedded at +476 inside a, not a copy of it.
	/// </summary>
	internal static unsafe dtsSearchJob* GetSearchJob(DSearchJob* a)
	{
		return (dtsSearchJob*)((byte*)a + 476);
	}
	/// <summary>
	/// Like SetSelections, SelectItems, SelectNone and SelectAll, this does nothing when the filter
	/// has no handle.
	/// </summary>
	internal static unsafe void SelectItemsBySearch(dtsSearchFilter* a, int iIndex, dtsSearchJob* searchJob, int fSelected)
	{
		uint filter = (uint)*(int*)a;
		if (filter != 0u)
		{
			dtsSF_SelectItemsBySearch(filter, iIndex, searchJob, fSelected);
		}
	}
	/// <summary>
	/// cjn stores v at +3732 unchanged.
	/// </summary>
	internal static unsafe void cjn(DSearchJob* a, int v)
	{
		*(int*)((byte*)a + 3732) = v;
	}
	internal static unsafe void SetSelections(dtsSearchFilter* a, int iIndex, uint* idList, uint idCount, int fSelected)
	{
		uint filter = (uint)*(int*)a;
		if (filter != 0u)
		{
			dtsSF_SetSelections(filter, iIndex, idList, idCount, fSelected);
		}
	}
	internal static unsafe void SelectItems(dtsSearchFilter* a, int iIndex, uint firstId, uint lastId, int fSelected)
	{
		uint filter = (uint)*(int*)a;
		if (filter != 0u)
		{
			dtsSF_SelectItems(filter, iIndex, firstId, lastId, fSelected);
		}
	}
	internal static unsafe void SelectNone(dtsSearchFilter* a, int iIndex)
	{
		uint filter = (uint)*(int*)a;
		if (filter != 0u)
		{
			dtsSF_SelectNone(filter, iIndex);
		}
	}
	internal static unsafe void SelectAll(dtsSearchFilter* a, int iIndex)
	{
		uint filter = (uint)*(int*)a;
		if (filter != 0u)
		{
			dtsSF_SelectAll(filter, iIndex);
		}
	}
	/// <summary>
	/// Any filter that a already holds is freed, and a then receives its own native copy of other's
	/// filter through dtsSF_Copy.
	/// </summary>
	internal static unsafe void Assign(dtsSearchFilter* a, dtsSearchFilter* other)
	{
		uint filter = (uint)*(int*)a;
		if (filter != 0u)
		{
			uint oldFilter = filter;
			*(int*)a = 0;
			dtsSF_Free(oldFilter);
		}
		*(int*)a = dtsSF_Copy(*(int*)other);
	}
	/// <summary>
	/// This is meant for memory that is not yet initialised. The slot is zeroed and then given a
	/// copy, and there is no earlier handle to free.
	/// </summary>
	[SpecialName()]
	internal static unsafe dtsSearchFilter* InitSearchFilter(dtsSearchFilter* a, dtsSearchFilter* other)
	{
		*(int*)a = 0;
		*(int*)a = dtsSF_Copy(*(int*)other);
		return a;
	}
	internal static unsafe int GetIndexCount(dtsSearchFilter* a)
	{
		return dtsSF_GetIndexCount(*(int*)a);
	}
	/// <summary>
	/// The cache handle lives at +4, not at +0.
	/// </summary>
	internal static unsafe void* GetCacheHandle(dtsIndexCache* a)
	{
		return (void*)*(int*)((byte*)a + 4);
	}
	/// <summary>
	/// The critical section sits at the very start of SearchJobStatus, so its address is passed
	/// directly to DeleteCriticalSection.
	/// </summary>
	internal static unsafe void Destroy(SearchJobStatus* a)
	{
		DeleteCriticalSection((_RTL_CRITICAL_SECTION*)a);
	}
	/// <summary>
	/// The NetSearchJob pointer is reinterpreted as DSearchJob, so the DSearchJob overload handles
	/// the message on the same memory.
	/// </summary>
	internal static unsafe void OnMessage(NetSearchJob* a, dtsMessage* msg)
	{
		OnMessage((DSearchJob*)a, msg);
	}
	/// <summary>
	/// The totals at +3796 and +3800 are written before the handler check, so they update even when
	/// no handler is attached.
	/// </summary>
	internal static unsafe void OnFound(NetSearchJob* a, int totalFiles, int totalHits, sbyte* name, int hitsInFile, dtsSearchResultsItem* item)
	{
		*(int*)((byte*)a + 3796) = totalFiles;
		*(int*)((byte*)a + 3800) = totalHits;
		NetSearchJob* handlerSlot = (NetSearchJob*)((byte*)a + 4064);
		if (GetSearchStatusHandler((SearchStatusHandlerRoot*)handlerSlot) != null)
		{
			NetSearchJob* itemSlot = (NetSearchJob*)((byte*)a + 4068);
			// The same item slot is reused on every call. The veto flag is reset to false before
			// the handler runs, so a veto on the previous item does not carry over to this one.
			Assign((SearchResultsItemRoot*)itemSlot, Converters.MakeResultsItem(item));
			GetResultsItemTarget((SearchResultsItemRoot*)itemSlot).VetoThisItem = false;
			GetSearchStatusHandlerTarget((SearchStatusHandlerRoot*)handlerSlot).OnFound(GetResultsItem((SearchResultsItemRoot*)itemSlot));
			// A veto sets the same byte that VetoItem sets.
			if (GetResultsItemTarget((SearchResultsItemRoot*)itemSlot).VetoThisItem)
			{
				*(sbyte*)((byte*)a + 3768) = 1;
			}
		}
	}
	/// <summary>
	/// The native file name is turned into a string only when a handler is attached, which avoids
	/// the conversion when nothing will receive it.
	/// </summary>
	internal static unsafe void OnSearchingFile(NetSearchJob* a, sbyte* @file, int toSearch, int searched)
	{
		NetSearchJob* handlerSlot = (NetSearchJob*)((byte*)a + 4064);
		if (GetSearchStatusHandler((SearchStatusHandlerRoot*)handlerSlot) != null)
		{
			string fileName = AsString(@file);
			GetSearchStatusHandlerTarget((SearchStatusHandlerRoot*)handlerSlot).OnSearchingFile(fileName);
		}
	}
	/// <summary>
	/// This follows the same pattern as OnSearchingFile, but for the index path.
	/// </summary>
	internal static unsafe void OnSearchingIndex(NetSearchJob* a, sbyte* indexPath)
	{
		NetSearchJob* handlerSlot = (NetSearchJob*)((byte*)a + 4064);
		if (GetSearchStatusHandler((SearchStatusHandlerRoot*)handlerSlot) != null)
		{
			string indexName = AsString(indexPath);
			GetSearchStatusHandlerTarget((SearchStatusHandlerRoot*)handlerSlot).OnSearchingIndex(indexName);
		}
	}
	/// <summary>
	/// A handle is allocated even for a null target. This keeps the slot holding a valid handle,
	/// which GetSearchStatusHandler and GetSearchStatusHandlerTarget need because they read the
	/// Target without checking.
	/// </summary>
	[SecuritySafeCritical()]
	[DebuggerStepThrough()]
	internal static unsafe SearchStatusHandlerRoot* Init(SearchStatusHandlerRoot* a)
	{
		IntPtr handlePtr = (IntPtr)GCHandle.Alloc(null);
		*(int*)a = (int)handlePtr.ToPointer();
		return a;
	}
	/// <summary>
	/// The slot takes a new handle to t. Free must later release it.
	/// </summary>
	internal static unsafe SearchStatusHandlerRoot* Init(SearchStatusHandlerRoot* a, ISearchStatusHandler t)
	{
		IntPtr handlePtr = (IntPtr)GCHandle.Alloc(t);
		*(int*)a = (int)handlePtr.ToPointer();
		return a;
	}
	/// <summary>
	/// Copying allocates a second handle to the same target. Each slot then owns its own handle,
	/// and Free can free one without affecting the other.
	/// </summary>
	[SpecialName()]
	internal static unsafe SearchStatusHandlerRoot* Init(SearchStatusHandlerRoot* a, SearchStatusHandlerRoot* r)
	{
		IntPtr sourcePtr = new IntPtr(*(int*)r);
		GCHandle handle = (GCHandle)sourcePtr;
		IntPtr handlePtr = (IntPtr)GCHandle.Alloc(handle.Target);
		*(int*)a = (int)handlePtr.ToPointer();
		return a;
	}
	/// <summary>
	/// This frees the handle and zeroes the slot. Any later GetSearchStatusHandler,
	/// GetSearchStatusHandlerTarget or Assign on this slot is invalid until Init runs again.
	/// </summary>
	[SecurityCritical()]
	[DebuggerStepThrough()]
	internal static unsafe void Free(SearchStatusHandlerRoot* a)
	{
		IntPtr handlePtr = new IntPtr(*(int*)a);
		GCHandle handle = (GCHandle)handlePtr;
		handle.Free();
		*(int*)a = 0;
	}
	/// <summary>
	/// This retargets the existing handle without allocating a new one, so the earlier target needs
	/// no separate release.
	/// </summary>
	[SecurityCritical()]
	[DebuggerStepThrough()]
	internal static unsafe SearchStatusHandlerRoot* Assign(SearchStatusHandlerRoot* a, ISearchStatusHandler t)
	{
		IntPtr handlePtr = new IntPtr(*(int*)a);
		GCHandle handle = (GCHandle)handlePtr;
		handle.Target = t;
		return a;
	}
	/// <summary>
	/// Only the target is copied from r. Each slot keeps its own handle, so freeing r later leaves
	/// a unaffected.
	/// </summary>
	internal static unsafe SearchStatusHandlerRoot* Assign(SearchStatusHandlerRoot* a, SearchStatusHandlerRoot* r)
	{
		ISearchStatusHandler handler = GetSearchStatusHandler(r);
		IntPtr handlePtr = new IntPtr(*(int*)a);
		GCHandle handle = (GCHandle)handlePtr;
		handle.Target = handler;
		return a;
	}
	/// <summary>
	/// GetSearchStatusHandler and GetSearchStatusHandlerTarget perform identical reads of the
	/// handle's Target.
	/// </summary>
	[SecuritySafeCritical()]
	internal static unsafe ISearchStatusHandler GetSearchStatusHandler(SearchStatusHandlerRoot* a)
	{
		IntPtr handlePtr = new IntPtr(*(int*)a);
		GCHandle handle = (GCHandle)handlePtr;
		return (ISearchStatusHandler)handle.Target;
	}
	[SecuritySafeCritical()]
	internal static unsafe ISearchStatusHandler GetSearchStatusHandlerTarget(SearchStatusHandlerRoot* a)
	{
		IntPtr handlePtr = new IntPtr(*(int*)a);
		GCHandle handle = (GCHandle)handlePtr;
		return (ISearchStatusHandler)handle.Target;
	}
	/// <summary>
	/// Same handle pattern as the status-handler slot: Free frees the handle, and Assign or
	/// GetResultsItem use it in between.
	/// </summary>
	[SecuritySafeCritical()]
	[DebuggerStepThrough()]
	internal static unsafe SearchResultsItemRoot* Init(SearchResultsItemRoot* a)
	{
		IntPtr handlePtr = (IntPtr)GCHandle.Alloc(null);
		*(int*)a = (int)handlePtr.ToPointer();
		return a;
	}
	[SecurityCritical()]
	[DebuggerStepThrough()]
	internal static unsafe void Free(SearchResultsItemRoot* a)
	{
		IntPtr handlePtr = new IntPtr(*(int*)a);
		GCHandle handle = (GCHandle)handlePtr;
		handle.Free();
		*(int*)a = 0;
	}
	[SecurityCritical()]
	[DebuggerStepThrough()]
	internal static unsafe SearchResultsItemRoot* Assign(SearchResultsItemRoot* a, SearchResultsItem t)
	{
		IntPtr handlePtr = new IntPtr(*(int*)a);
		GCHandle handle = (GCHandle)handlePtr;
		handle.Target = t;
		return a;
	}
	[SecuritySafeCritical()]
	internal static unsafe SearchResultsItem GetResultsItem(SearchResultsItemRoot* a)
	{
		IntPtr handlePtr = new IntPtr(*(int*)a);
		GCHandle handle = (GCHandle)handlePtr;
		return (SearchResultsItem)handle.Target;
	}
	[SecuritySafeCritical()]
	internal static unsafe SearchResultsItem GetResultsItemTarget(SearchResultsItemRoot* a)
	{
		IntPtr handlePtr = new IntPtr(*(int*)a);
		GCHandle handle = (GCHandle)handlePtr;
		return (SearchResultsItem)handle.Target;
	}
	/// <summary>
	/// The handler-2 slot follows the same Init, copy-Init, Assign, Free and getter steps as the
	/// status-handler slot.
	/// </summary>
	[SecuritySafeCritical()]
	[DebuggerStepThrough()]
	internal static unsafe SearchStatusHandler2Root* Init(SearchStatusHandler2Root* a)
	{
		IntPtr handlePtr = (IntPtr)GCHandle.Alloc(null);
		*(int*)a = (int)handlePtr.ToPointer();
		return a;
	}
	internal static unsafe SearchStatusHandler2Root* Init(SearchStatusHandler2Root* a, ISearchStatusHandler2 t)
	{
		IntPtr handlePtr = (IntPtr)GCHandle.Alloc(t);
		*(int*)a = (int)handlePtr.ToPointer();
		return a;
	}
	[SpecialName()]
	internal static unsafe SearchStatusHandler2Root* Init(SearchStatusHandler2Root* a, SearchStatusHandler2Root* r)
	{
		IntPtr sourcePtr = new IntPtr(*(int*)r);
		GCHandle handle = (GCHandle)sourcePtr;
		IntPtr handlePtr = (IntPtr)GCHandle.Alloc(handle.Target);
		*(int*)a = (int)handlePtr.ToPointer();
		return a;
	}
	[SecurityCritical()]
	[DebuggerStepThrough()]
	internal static unsafe void Free(SearchStatusHandler2Root* a)
	{
		IntPtr handlePtr = new IntPtr(*(int*)a);
		GCHandle handle = (GCHandle)handlePtr;
		handle.Free();
		*(int*)a = 0;
	}
	[SecurityCritical()]
	[DebuggerStepThrough()]
	internal static unsafe SearchStatusHandler2Root* Assign(SearchStatusHandler2Root* a, ISearchStatusHandler2 t)
	{
		IntPtr handlePtr = new IntPtr(*(int*)a);
		GCHandle handle = (GCHandle)handlePtr;
		handle.Target = t;
		return a;
	}
	internal static unsafe SearchStatusHandler2Root* Assign(SearchStatusHandler2Root* a, SearchStatusHandler2Root* r)
	{
		ISearchStatusHandler2 handler = GetSearchStatusHandler2(r);
		IntPtr handlePtr = new IntPtr(*(int*)a);
		GCHandle handle = (GCHandle)handlePtr;
		handle.Target = handler;
		return a;
	}
	[SecuritySafeCritical()]
	internal static unsafe ISearchStatusHandler2 GetSearchStatusHandler2(SearchStatusHandler2Root* a)
	{
		IntPtr handlePtr = new IntPtr(*(int*)a);
		GCHandle handle = (GCHandle)handlePtr;
		return (ISearchStatusHandler2)handle.Target;
	}
	[SecuritySafeCritical()]
	internal static unsafe ISearchStatusHandler2 GetSearchStatusHandler2Target(SearchStatusHandler2Root* a)
	{
		IntPtr handlePtr = new IntPtr(*(int*)a);
		GCHandle handle = (GCHandle)handlePtr;
		return (ISearchStatusHandler2)handle.Target;
	}
	/// <summary>
	/// The cache handle is stored as a 32-bit int at +3718, and SetFilterHandle stores its handle
	/// the same way at +3686.
	/// </summary>
	internal static unsafe void SetIndexCache(DSearchJob* a, void* hCache)
	{
		*(int*)((byte*)a + 3718) = (int)hCache;
	}
	internal static unsafe void SetFilterHandle(DSearchJob* a, void* hFilter)
	{
		*(int*)((byte*)a + 3686) = (int)hFilter;
	}
	/// <summary>
	/// ckz writes v to +3756, cla writes v to +3678, and clb writes a short to +3672.
	/// </summary>
	internal static unsafe void ckz(DSearchJob* a, int v)
	{
		*(int*)((byte*)a + 3756) = v;
	}
	internal static unsafe void cla(DSearchJob* a, int v)
	{
		*(int*)((byte*)a + 3678) = v;
	}
	internal static unsafe void clb(DSearchJob* a, short v)
	{
		*(short*)((byte*)a + 3672) = v;
	}
	/// <summary>
	/// The pointer is returned, and the holder's pointer and ownership byte are both cleared, so
	/// afterwards the holder reads as empty and not owning.
	/// </summary>
	internal static unsafe dtsSearchFilter* DetachSearchFilter(SearchFilterHolder* a)
	{
		int filter = *(int*)a;
		*(int*)a = 0;
		*(sbyte*)((byte*)a + 4) = 0;
		return (dtsSearchFilter*)filter;
	}
	/// <summary>
	/// The job embeds a holder with the same layout at +3760: the pointer is at +3760 and the
	/// ownership byte at +3764.
	/// </summary>
	internal static unsafe dtsSearchFilter* DetachSearchFilter(DSearchJob* a)
	{
		int filter = *(int*)((byte*)a + 3760);
		*(int*)((byte*)a + 3760) = 0;
		*(sbyte*)((byte*)a + 3760 + 4) = 0;
		return (dtsSearchFilter*)filter;
	}
	/// <summary>
	/// Counts and flags are fetched from native code only while the flag at +24 is 0. For example,
	/// the first call runs dtsSR_GetCounts and sets the flag to 1, and later calls return the
	/// cached int at +16 until something clears the flag.
	/// </summary>
	internal static unsafe int GetHitCount(dtsSearchResults* a)
	{
		int results = *(int*)((byte*)a + 4);
		if (*(int*)((byte*)a + 24) == 0)
		{
			dtsSR_GetCounts(results, (int*)((byte*)a + 12), (int*)((byte*)a + 16), (int*)((byte*)a + 20));
			dtsSR_GetSearchFlags(results, (int*)((byte*)a + 36), (int*)((byte*)a + 40));
		}
		*(int*)((byte*)a + 24) = 1;
		return *(int*)((byte*)a + 16);
	}
	internal static unsafe DSearchResults* DetachSearchResults(SearchResultsHolder* a)
	{
		int results = *(int*)a;
		*(int*)a = 0;
		*(sbyte*)((byte*)a + 4) = 0;
		return (DSearchResults*)results;
	}
	/// <summary>
	/// The results holder embedded at +3744 is emptied the same way as a standalone
	/// SearchResultsHolder.
	/// </summary>
	internal static unsafe DSearchResults* DetachSearchResults(DSearchJob* a)
	{
		int results = *(int*)((byte*)a + 3744);
		*(int*)((byte*)a + 3744) = 0;
		*(sbyte*)((byte*)a + 3744 + 4) = 0;
		return (DSearchResults*)results;
	}
	/// <summary>
	/// TakeSearchResults performs exactly the same steps as DetachSearchResults(DSearchJob*).
	/// </summary>
	internal static unsafe DSearchResults* TakeSearchResults(DSearchJob* a)
	{
		int results = *(int*)((byte*)a + 3744);
		*(int*)((byte*)a + 3744) = 0;
		*(sbyte*)((byte*)a + 3744 + 4) = 0;
		return (DSearchResults*)results;
	}
	/// <summary>
	/// A negative index count from native code marks the filter as not valid. A count of zero still
	/// counts as valid.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsValid(dtsSearchFilter* a)
	{
		return dtsSF_GetIndexCount(*(int*)a) >= 0;
	}
	/// <summary>
	/// This returns 1 when a native handle is stored and 0 otherwise, without asking native code.
	/// </summary>
	internal static unsafe int HasHandle(dtsSearchFilter* a)
	{
		return *(int*)a != 0 ? 1 : 0;
	}
	/// <summary>
	/// This sets the same byte at +3768 that OnFound sets when a handler vetoes an item.
	/// </summary>
	internal static unsafe void VetoItem(DSearchJob* a)
	{
		*(sbyte*)((byte*)a + 3768) = 1;
	}
	/// <summary>
	/// SetFlags and GetFlags share the int at +712. cln writes +748 and clo writes +744.
	/// </summary>
	internal static unsafe void SetFlags(DSearchReportJob* a, int v)
	{
		*(int*)((byte*)a + 712) = v;
	}
	internal static unsafe int GetFlags(DSearchReportJob* a)
	{
		return *(int*)((byte*)a + 712);
	}
	internal static unsafe void cln(DSearchReportJob* a, int n)
	{
		*(int*)((byte*)a + 748) = n;
	}
	internal static unsafe void clo(DSearchReportJob* a, int n)
	{
		*(int*)((byte*)a + 744) = n;
	}
	/// <summary>
	/// After the union, counts and flags are read again and the cache is marked valid, so
	/// GetHitCount reports the merged totals.
	/// </summary>
	internal static unsafe void UnionWith(dtsSearchResults* a, dtsSearchResults* other)
	{
		dtsSR_UnionWith(*(int*)((byte*)a + 4), *(int*)((byte*)other + 4));
		dtsSR_GetCounts(*(int*)((byte*)a + 4), (int*)((byte*)a + 12), (int*)((byte*)a + 16), (int*)((byte*)a + 20));
		dtsSR_GetSearchFlags(*(int*)((byte*)a + 4), (int*)((byte*)a + 36), (int*)((byte*)a + 40));
		*(int*)((byte*)a + 24) = 1;
	}
	/// <summary>
	/// Native code writes the intersection of A and B into a's results. The cache is then refreshed
	/// the same way as in UnionWith.
	/// </summary>
	internal static unsafe void IntersectionOf(dtsSearchResults* a, dtsSearchResults* A, dtsSearchResults* B)
	{
		dtsSR_IntersectionOf(*(int*)((byte*)a + 4), *(int*)((byte*)A + 4), *(int*)((byte*)B + 4));
		dtsSR_GetCounts(*(int*)((byte*)a + 4), (int*)((byte*)a + 12), (int*)((byte*)a + 16), (int*)((byte*)a + 20));
		dtsSR_GetSearchFlags(*(int*)((byte*)a + 4), (int*)((byte*)a + 36), (int*)((byte*)a + 40));
		*(int*)((byte*)a + 24) = 1;
	}
	/// <summary>
	/// The sbyte is cast straight to char, so 65 becomes 'A' while a negative value is
	/// sign-extended; for example, -1 becomes U+FFFF.
	/// </summary>
	internal static unsafe DWString* Append(DWString* a, sbyte c)
	{
		AppendChar(a, (char)c);
		return a;
	}
	/// <summary>
	/// Selection is handed to LoadItem, and its result is returned unchanged.
	/// </summary>
	internal static unsafe int SelectItem(DSearchResults* a, int i)
	{
		return LoadItem(a, i);
	}
	internal static unsafe void MakePdfHighlightFile(dtsSearchResults* a, int iItem, sbyte* fn, sbyte* tempFilename)
	{
		dtsSR_MakePdfHighlightFile(*(int*)((byte*)a + 4), iItem, fn, tempFilename);
	}
	/// <summary>
	/// The native result is returned as it is. maxLen bounds what is written into dest.
	/// </summary>
	internal static unsafe int UrlEncodeItem(dtsSearchResults* a, int iItem, sbyte* dest, int maxLen)
	{
		return dtsSR_UrlEncodeItem(*(int*)((byte*)a + 4), iItem, dest, maxLen);
	}
	/// <summary>
	/// The decode replaces the result set, so counts and flags are read again and the cache is
	/// marked valid before the native result is returned.
	/// </summary>
	internal static unsafe int UrlDecodeItem(dtsSearchResults* a, sbyte* str)
	{
		int result = dtsSR_UrlDecodeItem(*(int*)((byte*)a + 4), str);
		dtsSR_GetCounts(*(int*)((byte*)a + 4), (int*)((byte*)a + 12), (int*)((byte*)a + 16), (int*)((byte*)a + 20));
		dtsSR_GetSearchFlags(*(int*)((byte*)a + 4), (int*)((byte*)a + 36), (int*)((byte*)a + 40));
		*(int*)((byte*)a + 24) = 1;
		return result;
	}
	internal static unsafe void* SerializeAsXml(dtsSearchResults* a, int iItem)
	{
		return dtsSR_SerializeAsXml(*(int*)((byte*)a + 4), iItem);
	}
	/// <summary>
	/// The cache flag is cleared so the next GetHitCount call re-reads counts for the loaded XML.
	/// </summary>
	internal static unsafe void SerializeFromXml(dtsSearchResults* a, sbyte* s)
	{
		dtsSR_SerializeFromXml(*(int*)((byte*)a + 4), s);
		*(int*)((byte*)a + 24) = 0;
	}
	/// <summary>
	/// Like SerializeFromXml(dtsSearchResults*, sbyte*), but this version also calls UpdateCounts
	/// after loading.
	/// </summary>
	internal static unsafe void SerializeFromXml(DSearchResults* a, sbyte* s)
	{
		dtsSR_SerializeFromXml(*(int*)((byte*)a + 4), s);
		*(int*)((byte*)a + 24) = 0;
		UpdateCounts(a);
	}
	internal static unsafe void SetSortKey(dtsSearchResults* a, int iItem, sbyte* key)
	{
		dtsSR_SetSortKey(*(int*)((byte*)a + 4), iItem, key);
	}
	/// <summary>
	/// The cache flag is cleared before the native add, so the next GetHitCount reads the new
	/// totals. AddItem follows the same order.
	/// </summary>
	internal static unsafe int AddItems(dtsSearchResults* a, sbyte* indexRetrievedFrom, int count, int* docIds)
	{
		*(int*)((byte*)a + 24) = 0;
		return dtsSR_AddItems(*(int*)((byte*)a + 4), indexRetrievedFrom, count, docIds);
	}
	internal static unsafe int AddItem(dtsSearchResults* a, sbyte* indexRetrievedFrom, int docId, int hitCount, int* hits)
	{
		*(int*)((byte*)a + 24) = 0;
		return dtsSR_AddItem(*(int*)((byte*)a + 4), indexRetrievedFrom, docId, hitCount, hits);
	}
	/// <summary>
	/// A message is sent to the log only when logging is enabled and s is not blank.
	/// </summary>
	internal static unsafe void debugLog(sbyte* s)
	{
		if (gfLoggingEnabled != 0 && IsBlank(s) == 0)
		{
			dtssAddToLog(s);
		}
	}
	/// <summary>
	/// With no handle this does nothing. Otherwise the options are freed and the slot is zeroed.
	/// </summary>
	internal static unsafe void Free(dtsJobOptions* a)
	{
		uint jobOptions = (uint)*(int*)a;
		if (jobOptions != 0u)
		{
			dtsJO_Free(jobOptions);
			*(int*)a = 0;
		}
	}
	/// <summary>
	/// Any existing job options are freed before the new handle from dtsJO_Create is stored, so
	/// only one is ever held.
	/// </summary>
	internal static unsafe void Create(dtsJobOptions* a, dtsOptions* options)
	{
		uint jobOptions = (uint)*(int*)a;
		if (jobOptions != 0u)
		{
			dtsJO_Free(jobOptions);
			*(int*)a = 0;
		}
		*(int*)a = dtsJO_Create(options);
	}
	/// <summary>
	/// Nothing is written to options when no job-options handle exists.
	/// </summary>
	internal static unsafe void GetOptions(dtsJobOptions* a, dtsOptions* options)
	{
		uint jobOptions = (uint)*(int*)a;
		if (jobOptions != 0u)
		{
			dtsJO_GetOptions(jobOptions, options);
		}
	}
	/// <summary>
	/// Only the first byte is copied. op_Assign and CopyFrom differ only in that op_Assign returns
	/// a.
	/// </summary>
	[SpecialName()]
	internal static unsafe DAllocHandler* op_Assign(DAllocHandler* a, DAllocHandler* other)
	{
		*(sbyte*)a = *(sbyte*)other;
		return a;
	}
	internal static unsafe void CopyFrom(DAllocHandler* a, DAllocHandler* other)
	{
		*(sbyte*)a = *(sbyte*)other;
	}
	/// <summary>
	/// The copy is done entirely by __ExceptionPtrCopy, with a as the destination.
	/// </summary>
	[SpecialName()]
	internal static unsafe std._Exception_ptr* op_Assign(std._Exception_ptr* a, std._Exception_ptr* _Rhs)
	{
		__ExceptionPtrCopy((void*)a, (void*)_Rhs);
		return a;
	}
	/// <summary>
	/// The parent's first field is copied into the iterator's first field. A null parent leaves the
	/// iterator unchanged.
	/// </summary>
	internal static unsafe void Adopt(std._Iterator_base12* a, std._Container_base12* _Parent)
	{
		if (_Parent != null)
		{
			*(int*)a = *(int*)_Parent;
		}
	}
	[SpecialName()]
	internal static unsafe std.hd* op_Assign(std.hd* a, std.hd* b)
	{
		return a;
	}
	/// <summary>
	/// The 8-byte header is copied as one long, then a string of at most 1024 bytes is copied from
	/// +8.
	/// </summary>
	[SpecialName()]
	internal static unsafe DFileException* op_Assign(DFileException* a, DFileException* other)
	{
		*(long*)a = *(long*)other;
		SafeCopyString((sbyte*)((byte*)a + 8), (sbyte*)((byte*)other + 8), 1024);
		return a;
	}
	internal static unsafe void CopyFrom(DFileException* a, DFileException* other)
	{
		*(long*)a = *(long*)other;
		SafeCopyString((sbyte*)((byte*)a + 8), (sbyte*)((byte*)other + 8), 1024);
	}
	/// <summary>
	/// Field +4 is set to the fixed value 452 instead of being copied from other. Only the listed
	/// offsets are copied, and all other bytes of a keep their values. Strings at +28, +96 and +456
	/// go through bounded or property-aware copies.
	/// </summary>
	internal static unsafe void CopyFrom(DIndexInfo* a, DIndexInfo* other)
	{
		*(int*)((byte*)a + 4) = 452;
		*(int*)((byte*)a + 8) = *(int*)((byte*)other + 8);
		*(int*)((byte*)a + 12) = *(int*)((byte*)other + 12);
		*(int*)((byte*)a + 16) = *(int*)((byte*)other + 16);
		*(int*)((byte*)a + 20) = *(int*)((byte*)other + 20);
		*(int*)((byte*)a + 24) = *(int*)((byte*)other + 24);
		SafeCopyString((sbyte*)((byte*)a + 28), (sbyte*)((byte*)other + 28), 40);
		*(ushort*)((byte*)a + 68) = *(ushort*)((byte*)other + 68);
		*(sbyte*)((byte*)a + 70) = *(sbyte*)((byte*)other + 70);
		*(sbyte*)((byte*)a + 71) = *(sbyte*)((byte*)other + 71);
		*(sbyte*)((byte*)a + 72) = *(sbyte*)((byte*)other + 72);
		*(sbyte*)((byte*)a + 73) = *(sbyte*)((byte*)other + 73);
		*(sbyte*)((byte*)a + 74) = *(sbyte*)((byte*)other + 74);
		*(ushort*)((byte*)a + 75) = *(ushort*)((byte*)other + 75);
		*(sbyte*)((byte*)a + 77) = *(sbyte*)((byte*)other + 77);
		*(sbyte*)((byte*)a + 78) = *(sbyte*)((byte*)other + 78);
		*(sbyte*)((byte*)a + 79) = *(sbyte*)((byte*)other + 79);
		*(sbyte*)((byte*)a + 80) = *(sbyte*)((byte*)other + 80);
		*(sbyte*)((byte*)a + 81) = *(sbyte*)((byte*)other + 81);
		*(ushort*)((byte*)a + 82) = *(ushort*)((byte*)other + 82);
		*(sbyte*)((byte*)a + 84) = *(sbyte*)((byte*)other + 84);
		*(sbyte*)((byte*)a + 85) = *(sbyte*)((byte*)other + 85);
		*(sbyte*)((byte*)a + 86) = *(sbyte*)((byte*)other + 86);
		*(sbyte*)((byte*)a + 87) = *(sbyte*)((byte*)other + 87);
		*(sbyte*)((byte*)a + 88) = *(sbyte*)((byte*)other + 88);
		*(sbyte*)((byte*)a + 89) = *(sbyte*)((byte*)other + 89);
		*(sbyte*)((byte*)a + 90) = *(sbyte*)((byte*)other + 90);
		*(int*)((byte*)a + 92) = *(int*)((byte*)other + 92);
		*(long*)((byte*)a + 128) = *(long*)((byte*)other + 128);
		SafeCopyString((sbyte*)((byte*)a + 96), (sbyte*)((byte*)other + 96), 32);
		AssignString((DStringProperty*)((byte*)a + 456), (DStringProperty*)((byte*)other + 456));
	}
	[SpecialName()]
	internal static unsafe std.ie* op_Assign(std.ie* a, std.ie* b)
	{
		return a;
	}
	[SpecialName()]
	internal static unsafe std.ik* op_Assign(std.ik* a, std.ik* b)
	{
		return a;
	}
	/// <summary>
	/// The native builder is always freed. The memory of a is deleted only when bit 0 of b is set:
	/// b = 1 deletes it, b = 0 keeps it. a is returned either way.
	/// </summary>
	internal static unsafe void* Destroy(dtsWordListBuilder* a, uint b)
	{
		dtsWLB_Free(*(int*)a);
		if ((b & 1u) != 0u)
		{
			delete((void*)a);
		}
		return (void*)a;
	}
	/// <summary>
	/// The builder handle at +0 is passed to native code unchecked. SetFlags, GetField and GetWord
	/// all follow this pattern.
	/// </summary>
	internal static unsafe void SetFlags(dtsWordListBuilder* a, int wordListBuilderFlags)
	{
		dtsWLB_SetFlags(*(int*)a, wordListBuilderFlags);
	}
	internal static unsafe void GetField(dtsWordListBuilder* a, int iWord, sbyte* buf, int bufSize)
	{
		dtsWLB_GetField(*(int*)a, iWord, buf, bufSize);
	}
	/// <summary>
	/// The word is fetched through dtsWLB_GetWord2, which also fills count and docCount for the
	/// same word.
	/// </summary>
	internal static unsafe void GetWord(dtsWordListBuilder* a, int iWord, sbyte* buf, int bufSize, int* count, int* docCount)
	{
		dtsWLB_GetWord2(*(int*)a, iWord, buf, bufSize, count, docCount);
	}
}
