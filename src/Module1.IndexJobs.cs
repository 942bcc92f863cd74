/*
 * Static helpers give native index-job, search and option structures their field accessors by
 * reading and writing at fixed byte offsets, and wrap a native index-cache handle whose release
 * depends on an owns flag. Managed objects such as streams, data sources, status handlers and
 * progress objects reach native code through *Root structs whose first four bytes hold a GCHandle.
 * Init allocates the handle, Assign retargets it, the getters read its target and Free releases
 * it, so each Init needs a matching Free. Holder structs keep a pointer at offset 0 and an owns
 * flag at offset 4, and a holder destroys and deletes its job status only when that flag is set.
 * Progress callbacks for a .NET index job fetch the handler from its slot at 4740, fill the
 * progress value in the slot at 4748 and pass it to OnProgressUpdate.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using evveVan.Engine;

internal partial class Module1
{
	/// <summary>
	/// Copies the common prefix of two size-tagged structures whose first int gives their size,
	/// with zero meaning defaultSize. The copy length is the smaller of the two sizes. For example,
	/// a destination header of 0, a source header of 120 and defaultSize 100 give destSize 100 and
	/// sourceSize 120, so 100 bytes move and the destination header is then put back to 0.
	/// </summary>
	internal static unsafe void CopyFileInfo(dtsDataSourceFileInfo* pDest, dtsDataSourceFileInfo* pSource, int defaultSize)
	{
		int sourceSize, destSize, destVersion = *(int*)pDest;
		if (destVersion != 0)
		{
			destSize = destVersion;
		}
		else
		{
			destSize = defaultSize;
		}
		int bytesCount;
		int sourceVersion = *(int*)pSource;
		if (sourceVersion != 0)
		{
			sourceSize = sourceVersion;
		}
		else
		{
			sourceSize = defaultSize;
		}
		if (destSize < sourceSize)
		{
			bytesCount = destSize;
		}
		else
		{
			bytesCount = sourceSize;
		}
		// The copy overwrites the destination's size header with the source's, so the original
		// size is written back after the memmove. This keeps the caller's declared size, including
		// a zero one.
		memmove((void*)pDest, (void*)pSource, (uint)bytesCount);
		*(int*)pDest = destVersion;
	}

	/// <summary>
	/// The int at 1602 is compared with 2162, the byte just past the 64-bit length at 2154. Any
	/// smaller value means the 64-bit field is not consulted and the 32-bit length at 2134 is
	/// returned. The unsigned cast makes a negative value count as large, so it passes the check.
	/// </summary>
	internal static unsafe long GetFileLength(dtsContainerItemInfo* pItem)
	{
		if ((uint)(*(int*)((byte*)pItem + 1602)) < 2162u)
		{
			return *(int*)((byte*)pItem + 2134);
		}
		long nLength = *(long*)((byte*)pItem + 2154);
		// A zero 64-bit length falls back to the 32-bit field, so a structure whose length was
		// only ever set in 32 bits still reports it.
		if (nLength != 0L)
		{
			return nLength;
		}
		return *(int*)((byte*)pItem + 2134);
	}

	/// <summary>
	/// Uses the same 2162 test as GetFileLength, so the 64-bit field is written only when
	/// GetFileLength would read it. The 32-bit field at 2134 is written in every case, with either
	/// l or 0.
	/// </summary>
	internal static unsafe void SetFileLength(dtsContainerItemInfo* pItem, long l)
	{
		if ((uint)(*(int*)((byte*)pItem + 1602)) >= 2162u)
		{
			*(long*)((byte*)pItem + 2154) = l;
		}
		// The 32-bit field gets the length only up to int.MaxValue. Larger lengths store 0 there.
		// For example, 3,000,000,000 leaves 0 at 2134 and the full value at 2154.
		if (l <= int.MaxValue)
		{
			*(int*)((byte*)pItem + 2134) = (int)l;
			return;
		}
		*(int*)((byte*)pItem + 2134) = 0;
	}

	/// <summary>
	/// Reads the int at 732 as a TypeId with no range check, so an unmatched value yields an
	/// undeclared enum value.
	/// </summary>
	internal static unsafe TypeId GetTypeId(DFileConvertJob* self)
	{
		return (TypeId)(*(int*)((byte*)self + 732));
	}

	/// <summary>
	/// Returns the address of the error info embedded at offset 8, not a copy, so writes through
	/// the result change the job itself.
	/// </summary>
	internal static unsafe dtsErrorInfo* GetErrorInfo(DJobBase* self)
	{
		return (dtsErrorInfo*)((byte*)self + 8);
	}

	/// <summary>
	/// The options structure embedded at 240 of other is the source. AsOptStruct returns that same
	/// address, so both methods agree on the layout.
	/// </summary>
	internal static unsafe void Copy(DExtractionOptions* self, DExtractionOptions* other)
	{
		CopyFrom(self, (dtsExtractionOptions*)((byte*)other + 240));
	}

	internal static unsafe dtsExtractionOptions* AsOptStruct(DExtractionOptions* self)
	{
		return (dtsExtractionOptions*)((byte*)self + 240);
	}

	/// <summary>
	/// The supplied options are copied into the job's own options block at 760. The int at 744 is
	/// then set to the address of the job's byte 1000, a pointer into the job itself stored as a
	/// 32-bit int. Copying the job's bytes elsewhere therefore leaves 744 pointing into the first
	/// copy.
	/// </summary>
	internal static unsafe void Init(DFileConvertJob* self, DExtractionOptions* opts)
	{
		CopyFrom((DExtractionOptions*)((byte*)self + 760), (dtsExtractionOptions*)((byte*)opts + 240));
		*(int*)((byte*)self + 744) = (int)((byte*)self + 1000);
	}

	/// <summary>
	/// Offset 244 is four bytes into the options structure at 240 that AsOptStruct returns, so the
	/// flags land inside that embedded structure.
	/// </summary>
	internal static unsafe void SetFlags(DExtractionOptions* self, int f)
	{
		*(int*)((byte*)self + 244) = f;
	}

	/// <summary>
	/// GetDocNumber reads back this same int at 724.
	/// </summary>
	internal static unsafe void set_docId(DFileConvertJob* self, int docId)
	{
		*(int*)((byte*)self + 724) = docId;
	}

	/// <summary>
	/// The int at 720 is also what GetCompareMethod returns.
	/// </summary>
	internal static unsafe void set_type(DFileConvertJob* self, int t)
	{
		*(int*)((byte*)self + 720) = t;
	}

	/// <summary>
	/// Assign takes the destination first, so utf8Dest receives the property's text.
	/// </summary>
	internal static unsafe void AssignTo(DStringProperty* self, DString* utf8Dest)
	{
		Assign(utf8Dest, (DString*)self);
	}

	internal static unsafe int GetCompareMethod(DFileConvertJob* self)
	{
		return *(int*)((byte*)self + 720);
	}

	internal static unsafe int GetDocNumber(DFileConvertJob* self)
	{
		return *(int*)((byte*)self + 724);
	}

	/// <summary>
	/// When the int at 488 is zero or positive, the int at 239 is returned as a pointer. A negative
	/// value there gives null.
	/// </summary>
	internal unsafe static int* GetRequestFlagsPtr(DSearchResults* self)
	{
		if (*(int*)((byte*)self + 488) > -1)
		{
			return (int*)(*(int*)((byte*)self + 239));
		}
		return null;
	}

	/// <summary>
	/// Returns null under the same negative test on the int at 488.
	/// </summary>
	internal unsafe static int* GetResponseFlagsPtr(DSearchResults* self)
	{
		if (*(int*)((byte*)self + 488) > -1)
		{
			return (int*)(*(int*)((byte*)self + 239));
		}
		return null;
	}

	internal static unsafe int GetTotalDocCount(dtsSearchResults* self)
	{
		// The counts are fetched from the native results only once. The flag at 24 caches them, so
		// later calls return the stored total doc count at 20 without a native call.
		if (*(int*)((byte*)self + 24) == 0)
		{
			// The native results handle is the int at 4. The three counts land at 12, 16 and 20,
			// and only the one at 20 is returned here.
			dtsSR_GetCounts(*(int*)((byte*)self + 4), (int*)((byte*)self + 12), (int*)((byte*)self + 16), (int*)((byte*)self + 20));
			// The search flags go to 36 and 40 in the same pass, so they are filled whenever the
			// counts are.
			dtsSR_GetSearchFlags(*(int*)((byte*)self + 4), (int*)((byte*)self + 36), (int*)((byte*)self + 40));
		}
		*(int*)((byte*)self + 24) = 1;
		return *(int*)((byte*)self + 20);
	}

	/// <summary>
	/// UpdateFilterSpec runs before the address of the property at 612 is returned, so each call
	/// hands back the property as that update leaves it.
	/// </summary>
	internal unsafe static DStringProperty* filterSpec(DSearchResults* self)
	{
		UpdateFilterSpec(self);
		return (DStringProperty*)((byte*)self + 612);
	}

	/// <summary>
	/// The cast treats the property's start as a DString, the same reinterpretation AssignTo uses.
	/// </summary>
	internal unsafe static string AsString(DStringProperty* self)
	{
		return AsString((DString*)self);
	}

	/// <summary>
	/// Follows a destructor pattern also used for dtsErrorInfo, the index cache and CJobStatus.
	/// Cleanup always runs, bit 0 of flags also frees the memory, and self is returned either way.
	/// With flags set to 1, the returned pointer no longer refers to live memory.
	/// </summary>
	internal static unsafe void* Destroy(DOptions* self, uint flags)
	{
		DestroyOptions(self);
		if ((flags & 1u) != 0u)
		{
			delete((void*)self);
		}
		return (void*)self;
	}

	internal static unsafe void* Destroy(dtsErrorInfo* self, uint flags)
	{
		Clear(self);
		if ((flags & 1u) != 0u)
		{
			delete((void*)self);
		}
		return (void*)self;
	}

	/// <summary>
	/// The native handle is the int at 4, and the bool at 0 says whether this struct owns it. The
	/// handle is freed only when owned, but both fields are cleared whenever a handle is present,
	/// so a borrowed handle is simply forgotten. A zero handle makes the call do nothing.
	/// </summary>
	internal static unsafe void Release(dtsIndexCache* self)
	{
		uint cacheHandle = (uint)(*(int*)((byte*)self + 4));
		if (cacheHandle != 0u)
		{
			if (*(bool*)self)
			{
				dtsIndexCache_Free(cacheHandle);
			}
			*(int*)((byte*)self + 4) = 0;
			*(bool*)self = false;
		}
	}

	/// <summary>
	/// With no handle the status structure is left untouched, so callers cannot treat it as filled
	/// in.
	/// </summary>
	internal static unsafe void GetStatus(dtsIndexCache* self, dtsIndexCacheStatus* status)
	{
		uint cacheHandle = (uint)(*(int*)((byte*)self + 4));
		if (cacheHandle != 0u)
		{
			dtsIndexCache_GetStatus(cacheHandle, status);
		}
	}

	internal static unsafe void SetOptions(dtsIndexCache* self, dtsIndexCacheOptions* options)
	{
		uint cacheHandle = (uint)(*(int*)((byte*)self + 4));
		if (cacheHandle != 0u)
		{
			dtsIndexCache_SetOptions(cacheHandle, options);
		}
	}

	/// <summary>
	/// Returns false both when there is no handle and when the native close reports 0, so the two
	/// cases can't be told apart here.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool CloseIndex(dtsIndexCache* self, sbyte* filenamePattern)
	{
		uint cacheHandle = (uint)(*(int*)((byte*)self + 4));
		return cacheHandle != 0u && dtsIndexCache_CloseIndex(cacheHandle, filenamePattern) != 0;
	}

	/// <summary>
	/// Returns null when no handle is held. Otherwise the native list pointer is passed back as is.
	/// </summary>
	internal static unsafe void* GetIndexListClone(dtsIndexCache* self)
	{
		uint cacheHandle = (uint)(*(int*)((byte*)self + 4));
		if (cacheHandle != 0u)
		{
			return (void*)dtsIndexCache_GetOpenIndexes(cacheHandle);
		}
		return null;
	}

	/// <summary>
	/// Clearing both the owns flag and the handle makes Release, Destroy, GetStatus, SetOptions,
	/// CloseIndex and GetIndexListClone do nothing until a handle is stored at 4.
	/// </summary>
	internal static unsafe void Init(dtsIndexCache* self)
	{
		*(sbyte*)self = 0;
		*(int*)((byte*)self + 4) = 0;
	}

	/// <summary>
	/// Same steps as Release, without freeing the struct's own memory.
	/// </summary>
	internal static unsafe void Destroy(dtsIndexCache* self)
	{
		uint cacheHandle = (uint)(*(int*)((byte*)self + 4));
		if (cacheHandle != 0u)
		{
			if (*(bool*)self)
			{
				dtsIndexCache_Free(cacheHandle);
			}
			*(int*)((byte*)self + 4) = 0;
			*(bool*)self = false;
		}
	}

	/// <summary>
	/// Releases the handle as Release does, then frees the struct itself when bit 0 of flags is
	/// set.
	/// </summary>
	internal static unsafe void* Destroy(dtsIndexCache* self, uint flags)
	{
		uint cacheHandle = (uint)(*(int*)((byte*)self + 4));
		if (cacheHandle != 0u)
		{
			if (*(bool*)self)
			{
				dtsIndexCache_Free(cacheHandle);
			}
			*(int*)((byte*)self + 4) = 0;
			*(bool*)self = false;
		}
		if ((flags & 1u) != 0u)
		{
			delete((void*)self);
		}
		return (void*)self;
	}

	/// <summary>
	/// A job status holds index progress at 0, merge status at 420 and verify status at 552. The
	/// ints at 684, 688 and 692 mark which of those three CopyStateFrom treats as filled. Clearing
	/// resets all five trailing ints, including 696 and 700, to 0.
	/// </summary>
	internal static unsafe void ClearContents(InternalApiIndexJob.CJobStatus* self)
	{
		ClearInfo((InternalApiIndexJob.CIndexProgressWithBuffers*)self);
		ClearInfo((InternalApiIndexJob.CMergeStatusWithBuffers*)((byte*)self + 420));
		ClearInfo((InternalApiIndexJob.CVerifyStatusWithBuffers*)((byte*)self + 552));
		*(int*)((byte*)self + 688) = 0;
		*(int*)((byte*)self + 692) = 0;
		*(int*)((byte*)self + 684) = 0;
		*(int*)((byte*)self + 700) = 0;
		*(int*)((byte*)self + 696) = 0;
	}

	/// <summary>
	/// With fLazy nonzero, nothing is copied while both statuses hold the same int at 696. For
	/// example, fLazy 1 with 5 in both copies nothing, while 5 against 6 copies and leaves self at
	/// 6. A zero fLazy always copies.
	/// </summary>
	internal static unsafe void CopyStateFrom(InternalApiIndexJob.CJobStatus* self, InternalApiIndexJob.CJobStatus* other, int fLazy)
	{
		if (fLazy == 0 || *(int*)((byte*)self + 696) != *(int*)((byte*)other + 696))
		{
			*(int*)((byte*)self + 684) = *(int*)((byte*)other + 684);
			*(int*)((byte*)self + 688) = *(int*)((byte*)other + 688);
			*(int*)((byte*)self + 692) = *(int*)((byte*)other + 692);
			*(int*)((byte*)self + 700) = *(int*)((byte*)other + 700);
			// A section is copied only when the flag just taken from other is set, so a section
			// whose flag is 0 keeps whatever self already held. The int at 696 is copied only
			// after the sections.
			if (*(int*)((byte*)self + 684) != 0)
			{
				CopyInfo((InternalApiIndexJob.CIndexProgressWithBuffers*)self, (dtsIndexProgressInfo*)other);
			}
			if (*(int*)((byte*)self + 688) != 0)
			{
				CopyInfo((InternalApiIndexJob.CMergeStatusWithBuffers*)((byte*)self + 420), (dtsMergeStatusInfo*)((byte*)other + 420));
			}
			if (*(int*)((byte*)self + 692) != 0)
			{
				CopyInfo((InternalApiIndexJob.CVerifyStatusWithBuffers*)((byte*)self + 552), (dtsVerifyStatusInfo*)((byte*)other + 552));
			}
			*(int*)((byte*)self + 696) = *(int*)((byte*)other + 696);
		}
	}

	internal unsafe static void OnIndexProgress(InternalApiIndexJob.CApiIndexJob* job, dtsIndexProgressInfo* info)
	{
	}

	internal unsafe static void OnMergeProgress(InternalApiIndexJob.CApiIndexJob* job, dtsMergeStatusInfo* info)
	{
	}

	internal unsafe static void OnVerifyProgress(InternalApiIndexJob.CApiIndexJob* job, dtsVerifyStatusInfo* info)
	{
	}

	internal unsafe static void OnIndexJobDone(InternalApiIndexJob.CApiIndexJob* job)
	{
	}

	/// <summary>
	/// The int at 1784 is handed back as a pointer with no check.
	/// </summary>
	internal unsafe static void* GetInfo(InternalApiIndexJob.CInputStreamMaker* self)
	{
		return (void*)(*(int*)((byte*)self + 1784));
	}

	/// <summary>
	/// When the bool at 226 is set, two ints from the block at 228 (at +12 and +4) go to Append.
	/// The flag is returned so the caller knows whether anything was added.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AppendIfSet(CNetDataSource* self, DString* dest)
	{
		if (*(bool*)((byte*)self + 226))
		{
			Append(dest, *(int*)((byte*)self + 228 + 12), *(int*)((byte*)self + 228 + 4));
		}
		return *(bool*)((byte*)self + 226);
	}

	/// <summary>
	/// Same layout as the CNetDataSource version, shifted. The flag is at 4982, and the ints at
	/// 4996 and 4988 are 4984+12 and 4984+4.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AppendIfSet(CApiIndexJobForNet* self, DString* dest)
	{
		if (*(bool*)((byte*)self + 4982))
		{
			Append(dest, *(int*)((byte*)self + 4996), *(int*)((byte*)self + 4988));
		}
		return *(bool*)((byte*)self + 4982);
	}

	/// <summary>
	/// The handler slot at 4740 and the progress slot at 4748 are both GCHandle roots inside the
	/// job. When no handler is set, UpdateProgressInfo is skipped too, so the progress value is not
	/// refreshed.
	/// </summary>
	internal unsafe static void OnIndexProgress(CApiIndexJobForNet* self, dtsIndexProgressInfo* info)
	{
		CApiIndexJobForNet* handler = (CApiIndexJobForNet*)((byte*)self + 4740);
		if (GetStatusHandler((IndexStatusHandlerRoot*)handler) != null)
		{
			UpdateProgressInfo(self, info);
			GetStatusHandlerTarget((IndexStatusHandlerRoot*)handler).OnProgressUpdate(GetProgressInfo((IndexProgressInfoRoot*)((byte*)self + 4748)));
		}
	}

	/// <summary>
	/// Step, UpdateType and PercentDone (the int at 44 of info) are set on the value taken from the
	/// slot at 4748. The handler is then given the value read from that slot again. Nothing happens
	/// when no handler is set.
	/// </summary>
	internal unsafe static void OnMergeProgress(CApiIndexJobForNet* self, dtsMergeStatusInfo* info)
	{
		IndexProgressInfo progressInfo;
		CApiIndexJobForNet* progressSlot;
		CApiIndexJobForNet* handler = (CApiIndexJobForNet*)((byte*)self + 4740);
		if (GetStatusHandler((IndexStatusHandlerRoot*)handler) != null)
		{
			progressSlot = (CApiIndexJobForNet*)((byte*)self + 4748);
			progressInfo = GetProgressInfo((IndexProgressInfoRoot*)progressSlot);
			progressInfo.Step = IndexingStep.ixStepMergingIndexes;
			progressInfo.UpdateType = MessageCode.dtsnIndexMergeJobProgress;
			progressInfo.PercentDone = *(int*)((byte*)info + 44);
			GetStatusHandlerTarget((IndexStatusHandlerRoot*)handler).OnProgressUpdate(GetProgressInfo((IndexProgressInfoRoot*)progressSlot));
		}
	}

	/// <summary>
	/// Same sequence as OnMergeProgress, with the verify step and PercentDone taken from the int at
	/// 28 of info.
	/// </summary>
	internal unsafe static void OnVerifyProgress(CApiIndexJobForNet* self, dtsVerifyStatusInfo* info)
	{
		IndexProgressInfo progressInfo;
		CApiIndexJobForNet* progressSlot;
		CApiIndexJobForNet* handler = (CApiIndexJobForNet*)((byte*)self + 4740);
		if (GetStatusHandler((IndexStatusHandlerRoot*)handler) != null)
		{
			progressSlot = (CApiIndexJobForNet*)((byte*)self + 4748);
			progressInfo = GetProgressInfo((IndexProgressInfoRoot*)progressSlot);
			progressInfo.Step = IndexingStep.ixStepVerifyingIndex;
			progressInfo.UpdateType = MessageCode.dtsnIndexVerifyProgress;
			progressInfo.PercentDone = *(int*)((byte*)info + 28);
			GetStatusHandlerTarget((IndexStatusHandlerRoot*)handler).OnProgressUpdate(GetProgressInfo((IndexProgressInfoRoot*)progressSlot));
		}
	}

	/// <summary>
	/// The owns flag is set only for a non-null p, so wrapping null leaves an empty holder that
	/// owns nothing.
	/// </summary>
	internal unsafe static InputStreamHolder* Wrap(InputStreamHolder* self, DInputStreamBase* p)
	{
		*(bool*)((byte*)self + 4) = false;
		*(int*)self = (int)p;
		*(bool*)((byte*)self + 4) = p != null;
		return self;
	}

	/// <summary>
	/// GCHandle.Alloc(null) gives a normal handle with no target, ready for a later Assign. The
	/// handle's value is stored as a 32-bit int in the first four bytes.
	/// </summary>
	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static StreamRoot* Init(StreamRoot* self)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(int*)self = (int)intPtr.ToPointer();
		return self;
	}

	/// <summary>
	/// A normal GCHandle keeps t from being collected until Free is called.
	/// </summary>
	internal unsafe static StreamRoot* Init(StreamRoot* self, Stream t)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(t);
		*(int*)self = (int)intPtr.ToPointer();
		return self;
	}

	/// <summary>
	/// A second handle to the same Stream is allocated, so each root owns its own handle and
	/// freeing one leaves the other valid.
	/// </summary>
	internal unsafe static StreamRoot* Init(StreamRoot* self, StreamRoot* r)
	{
		IntPtr intPtr = new IntPtr(*(int*)r);
		GCHandle handle = (GCHandle)intPtr;
		IntPtr intPtr2 = (IntPtr)GCHandle.Alloc(handle.Target);
		*(int*)self = (int)intPtr2.ToPointer();
		return self;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void Free(StreamRoot* self)
	{
		IntPtr intPtr = new IntPtr(*(int*)self);
		GCHandle gcHandle = (GCHandle)intPtr;
		gcHandle.Free();
		*(int*)self = 0;
	}

	/// <summary>
	/// The existing handle is retargeted rather than replaced, so self keeps its own handle and
	/// needs no extra Free.
	/// </summary>
	internal unsafe static StreamRoot* Assign(StreamRoot* self, StreamRoot* r)
	{
		Stream t = GetStream(r);
		IntPtr intPtr = new IntPtr(*(int*)self);
		GCHandle gcHandle = (GCHandle)intPtr;
		gcHandle.Target = t;
		return self;
	}

	[SecuritySafeCritical]
	internal unsafe static Stream GetStream(StreamRoot* self)
	{
		IntPtr intPtr = new IntPtr(*(int*)self);
		GCHandle handle = (GCHandle)intPtr;
		return (Stream)handle.Target;
	}

	[SecuritySafeCritical]
	internal unsafe static Stream GetStreamTarget(StreamRoot* self)
	{
		IntPtr intPtr = new IntPtr(*(int*)self);
		GCHandle handle = (GCHandle)intPtr;
		return (Stream)handle.Target;
	}

	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static ByteArrayRoot* Init(ByteArrayRoot* self)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(int*)self = (int)intPtr.ToPointer();
		return self;
	}

	/// <summary>
	/// The handle has the default normal type, so the array is kept alive but not pinned, and its
	/// address may still change.
	/// </summary>
	internal unsafe static ByteArrayRoot* Init(ByteArrayRoot* self, byte[] t)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(t);
		*(int*)self = (int)intPtr.ToPointer();
		return self;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void Free(ByteArrayRoot* self)
	{
		IntPtr intPtr = new IntPtr(*(int*)self);
		GCHandle gcHandle = (GCHandle)intPtr;
		gcHandle.Free();
		*(int*)self = 0;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static ByteArrayRoot* Assign(ByteArrayRoot* self, byte[] t)
	{
		IntPtr intPtr = new IntPtr(*(int*)self);
		GCHandle gcHandle = (GCHandle)intPtr;
		gcHandle.Target = t;
		return self;
	}

	/// <summary>
	/// Takes r's array and points self's existing handle at it, so both roots refer to one array.
	/// </summary>
	internal unsafe static ByteArrayRoot* Assign(ByteArrayRoot* self, ByteArrayRoot* r)
	{
		byte[] t = GetBytes(r);
		IntPtr intPtr = new IntPtr(*(int*)self);
		GCHandle gcHandle = (GCHandle)intPtr;
		gcHandle.Target = t;
		return self;
	}

	[SecuritySafeCritical]
	internal unsafe static byte[] GetBytes(ByteArrayRoot* self)
	{
		IntPtr intPtr = new IntPtr(*(int*)self);
		GCHandle handle = (GCHandle)intPtr;
		return (byte[])handle.Target;
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static DataSourceRoot* Init(DataSourceRoot* self)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(int*)self = (int)intPtr.ToPointer();
		return self;
	}

	internal unsafe static DataSourceRoot* Init(DataSourceRoot* self, DataSource t)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(t);
		*(int*)self = (int)intPtr.ToPointer();
		return self;
	}

	/// <summary>
	/// Allocates its own handle to r's DataSource, so both roots must be freed separately.
	/// </summary>
	internal unsafe static DataSourceRoot* Init(DataSourceRoot* self, DataSourceRoot* r)
	{
		IntPtr intPtr = new IntPtr(*(int*)r);
		GCHandle handle = (GCHandle)intPtr;
		IntPtr intPtr2 = (IntPtr)GCHandle.Alloc(handle.Target);
		*(int*)self = (int)intPtr2.ToPointer();
		return self;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void Free(DataSourceRoot* self)
	{
		IntPtr intPtr = new IntPtr(*(int*)self);
		GCHandle gcHandle = (GCHandle)intPtr;
		gcHandle.Free();
		*(int*)self = 0;
	}

	/// <summary>
	/// Reads r through GetDataSourceTarget, which returns the same target as GetDataSource.
	/// </summary>
	internal unsafe static DataSourceRoot* Assign(DataSourceRoot* self, DataSourceRoot* r)
	{
		DataSource t = GetDataSourceTarget(r);
		IntPtr intPtr = new IntPtr(*(int*)self);
		GCHandle gcHandle = (GCHandle)intPtr;
		gcHandle.Target = t;
		return self;
	}

	[SecuritySafeCritical]
	internal unsafe static DataSource GetDataSource(DataSourceRoot* self)
	{
		IntPtr intPtr = new IntPtr(*(int*)self);
		GCHandle handle = (GCHandle)intPtr;
		return (DataSource)handle.Target;
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static IndexStatusHandlerRoot* Init(IndexStatusHandlerRoot* self)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(int*)self = (int)intPtr.ToPointer();
		return self;
	}

	internal unsafe static IndexStatusHandlerRoot* Init(IndexStatusHandlerRoot* self, IIndexStatusHandler t)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(t);
		*(int*)self = (int)intPtr.ToPointer();
		return self;
	}

	internal unsafe static IndexStatusHandlerRoot* Init(IndexStatusHandlerRoot* self, IndexStatusHandlerRoot* r)
	{
		IntPtr intPtr = new IntPtr(*(int*)r);
		GCHandle handle = (GCHandle)intPtr;
		IntPtr intPtr2 = (IntPtr)GCHandle.Alloc(handle.Target);
		*(int*)self = (int)intPtr2.ToPointer();
		return self;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void Free(IndexStatusHandlerRoot* self)
	{
		IntPtr intPtr = new IntPtr(*(int*)self);
		GCHandle gcHandle = (GCHandle)intPtr;
		gcHandle.Free();
		*(int*)self = 0;
	}

	/// <summary>
	/// Copies r's handler into self's handle. The handle itself is not shared.
	/// </summary>
	internal unsafe static IndexStatusHandlerRoot* Assign(IndexStatusHandlerRoot* self, IndexStatusHandlerRoot* r)
	{
		IIndexStatusHandler t = GetStatusHandler(r);
		IntPtr intPtr = new IntPtr(*(int*)self);
		GCHandle gcHandle = (GCHandle)intPtr;
		gcHandle.Target = t;
		return self;
	}

	[SecuritySafeCritical]
	internal unsafe static IIndexStatusHandler GetStatusHandler(IndexStatusHandlerRoot* self)
	{
		IntPtr intPtr = new IntPtr(*(int*)self);
		GCHandle handle = (GCHandle)intPtr;
		return (IIndexStatusHandler)handle.Target;
	}

	[SecuritySafeCritical]
	internal unsafe static IIndexStatusHandler GetStatusHandlerTarget(IndexStatusHandlerRoot* self)
	{
		IntPtr intPtr = new IntPtr(*(int*)self);
		GCHandle handle = (GCHandle)intPtr;
		return (IIndexStatusHandler)handle.Target;
	}

	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static IndexProgressInfoRoot* Init(IndexProgressInfoRoot* self)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(int*)self = (int)intPtr.ToPointer();
		return self;
	}

	internal unsafe static IndexProgressInfoRoot* Init(IndexProgressInfoRoot* self, IndexProgressInfo t)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(t);
		*(int*)self = (int)intPtr.ToPointer();
		return self;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void Free(IndexProgressInfoRoot* self)
	{
		IntPtr intPtr = new IntPtr(*(int*)self);
		GCHandle gcHandle = (GCHandle)intPtr;
		gcHandle.Free();
		*(int*)self = 0;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static IndexProgressInfoRoot* Assign(IndexProgressInfoRoot* self, IndexProgressInfo t)
	{
		IntPtr intPtr = new IntPtr(*(int*)self);
		GCHandle gcHandle = (GCHandle)intPtr;
		gcHandle.Target = t;
		return self;
	}

	/// <summary>
	/// Reads r's progress value and makes it the target of self's existing handle.
	/// </summary>
	internal unsafe static IndexProgressInfoRoot* Assign(IndexProgressInfoRoot* self, IndexProgressInfoRoot* r)
	{
		IndexProgressInfo t = GetProgressInfo(r);
		IntPtr intPtr = new IntPtr(*(int*)self);
		GCHandle gcHandle = (GCHandle)intPtr;
		gcHandle.Target = t;
		return self;
	}

	[SecuritySafeCritical]
	internal unsafe static IndexProgressInfo GetProgressInfo(IndexProgressInfoRoot* self)
	{
		IntPtr intPtr = new IntPtr(*(int*)self);
		GCHandle handle = (GCHandle)intPtr;
		return (IndexProgressInfo)handle.Target;
	}

	[SecuritySafeCritical]
	internal unsafe static IndexProgressInfo GetProgressInfoTarget(IndexProgressInfoRoot* self)
	{
		IntPtr intPtr = new IntPtr(*(int*)self);
		GCHandle handle = (GCHandle)intPtr;
		return (IndexProgressInfo)handle.Target;
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static IndexFileInfoRoot* Init(IndexFileInfoRoot* self)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(int*)self = (int)intPtr.ToPointer();
		return self;
	}

	internal unsafe static IndexFileInfoRoot* Init(IndexFileInfoRoot* self, IndexFileInfo t)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(t);
		*(int*)self = (int)intPtr.ToPointer();
		return self;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void Free(IndexFileInfoRoot* self)
	{
		IntPtr intPtr = new IntPtr(*(int*)self);
		GCHandle gcHandle = (GCHandle)intPtr;
		gcHandle.Free();
		*(int*)self = 0;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static IndexFileInfoRoot* Assign(IndexFileInfoRoot* self, IndexFileInfo t)
	{
		IntPtr intPtr = new IntPtr(*(int*)self);
		GCHandle gcHandle = (GCHandle)intPtr;
		gcHandle.Target = t;
		return self;
	}

	internal unsafe static IndexFileInfoRoot* Assign(IndexFileInfoRoot* self, IndexFileInfoRoot* r)
	{
		IndexFileInfo t = GetFileInfo(r);
		IntPtr intPtr = new IntPtr(*(int*)self);
		GCHandle gcHandle = (GCHandle)intPtr;
		gcHandle.Target = t;
		return self;
	}

	[SecuritySafeCritical]
	internal unsafe static IndexFileInfo GetFileInfo(IndexFileInfoRoot* self)
	{
		IntPtr intPtr = new IntPtr(*(int*)self);
		GCHandle handle = (GCHandle)intPtr;
		return (IndexFileInfo)handle.Target;
	}

	/// <summary>
	/// The holder takes ownership of any non-null p, and a later Destroy, Release or Assign
	/// destroys and deletes it.
	/// </summary>
	internal unsafe static JobStatusHolder* Init(JobStatusHolder* self, InternalApiIndexJob.CJobStatus* p)
	{
		*(bool*)((byte*)self + 4) = false;
		*(int*)self = (int)p;
		*(bool*)((byte*)self + 4) = p != null;
		return self;
	}

	/// <summary>
	/// The pointer is cleared before the status is destroyed, so the holder never refers to memory
	/// being freed. A holder that does not own its status only forgets it.
	/// </summary>
	internal unsafe static void Destroy(JobStatusHolder* self)
	{
		if (*(bool*)((byte*)self + 4))
		{
			InternalApiIndexJob.CJobStatus* ownedStatus = (InternalApiIndexJob.CJobStatus*)(*(int*)self);
			*(int*)self = 0;
			if (ownedStatus != null)
			{
				DestroyJobStatus(ownedStatus);
				delete((void*)ownedStatus);
			}
		}
		*(int*)self = 0;
		*(bool*)((byte*)self + 4) = false;
	}

	/// <summary>
	/// Returns the held pointer without changing ownership, and the result can be null.
	/// </summary>
	internal unsafe static InternalApiIndexJob.CJobStatus* GetJobStatus(JobStatusHolder* self)
	{
		return (InternalApiIndexJob.CJobStatus*)(*(int*)self);
	}

	internal unsafe static InternalApiIndexJob.CJobStatus* GetJobStatusPointer(JobStatusHolder* self)
	{
		return (InternalApiIndexJob.CJobStatus*)(*(int*)self);
	}

	/// <summary>
	/// Drops the pointer and ownership without destroying anything, so whoever took the pointer
	/// must now free it.
	/// </summary>
	internal unsafe static void Negate(InputStreamHolder* self)
	{
		*(bool*)((byte*)self + 4) = false;
		*(int*)self = 0;
	}

	[SecuritySafeCritical]
	internal unsafe static DataSource GetDataSourceTarget(DataSourceRoot* self)
	{
		IntPtr intPtr = new IntPtr(*(int*)self);
		GCHandle handle = (GCHandle)intPtr;
		return (DataSource)handle.Target;
	}

	/// <summary>
	/// Same steps as Destroy. The holder can be reused afterward with Assign.
	/// </summary>
	internal unsafe static void Release(JobStatusHolder* self)
	{
		if (*(bool*)((byte*)self + 4))
		{
			InternalApiIndexJob.CJobStatus* ownedStatus = (InternalApiIndexJob.CJobStatus*)(*(int*)self);
			*(int*)self = 0;
			if (ownedStatus != null)
			{
				DestroyJobStatus(ownedStatus);
				delete((void*)ownedStatus);
			}
		}
		*(int*)self = 0;
		*(bool*)((byte*)self + 4) = false;
	}

	internal unsafe static InternalApiIndexJob.CJobStatus* Assign(JobStatusHolder* self, InternalApiIndexJob.CJobStatus* p)
	{
		// The old owned status is destroyed before the new pointer is taken. Assigning the pointer
		// already held changes nothing.
		if (p == (InternalApiIndexJob.CJobStatus*)(*(int*)self))
		{
			return p;
		}
		// Any non-null p becomes owned below, so the caller must not delete it after this call.
		if (*(bool*)((byte*)self + 4))
		{
			InternalApiIndexJob.CJobStatus* ownedStatus = (InternalApiIndexJob.CJobStatus*)(*(int*)self);
			*(int*)self = 0;
			if (ownedStatus != null)
			{
				DestroyJobStatus(ownedStatus);
				delete((void*)ownedStatus);
			}
		}
		*(bool*)((byte*)self + 4) = false;
		*(int*)self = (int)p;
		*(bool*)((byte*)self + 4) = p != null;
		return p;
	}

	/// <summary>
	/// Gives up the status without deleting it, so the caller that got it through GetJobStatus
	/// becomes responsible for it.
	/// </summary>
	internal unsafe static void Negate(JobStatusHolder* self)
	{
		*(bool*)((byte*)self + 4) = false;
		*(int*)self = 0;
	}

	/// <summary>
	/// DestroyJobStatus always runs, and bit 0 of flags also frees the status's memory.
	/// </summary>
	internal unsafe static void* Destroy(InternalApiIndexJob.CJobStatus* self, uint flags)
	{
		DestroyJobStatus(self);
		if ((flags & 1u) != 0u)
		{
			delete((void*)self);
		}
		return (void*)self;
	}

	/// <summary>
	/// The ints at 0, 4, 8, 16 and 20 and the bool at 24 are cleared before AllocBuffer runs.
	/// </summary>
	internal unsafe static DwordArray* Init(DwordArray* self, int aSize)
	{
		*(int*)self = 0;
		*(int*)((byte*)self + 4) = 0;
		*(int*)((byte*)self + 8) = 0;
		*(int*)((byte*)self + 16) = 0;
		*(int*)((byte*)self + 20) = 0;
		*(bool*)((byte*)self + 24) = false;
		// Sizes below 1 are raised to 1, so AllocBuffer gets 1 for either 0 or -5.
		if (aSize < 1)
		{
			aSize = 1;
		}
		AllocBuffer(self, aSize);
		return self;
	}

	/// <summary>
	/// The buffer at 8 is deleted only when nonzero and then cleared, so a second Release deletes
	/// nothing. The fields at 0 and 4 are reset either way.
	/// </summary>
	internal unsafe static void Release(DwordArray* self)
	{
		uint bufferAddress = (uint)(*(int*)((byte*)self + 8));
		if (bufferAddress != 0u)
		{
			DeleteArray(bufferAddress);
			*(int*)((byte*)self + 8) = 0;
		}
		*(int*)self = 0;
		*(int*)((byte*)self + 4) = 0;
	}

	/// <summary>
	/// Scans the set in order and returns the index of the first entry equal to s. It returns -1
	/// when none match or the set is empty. Only exact equality up to the terminating zero counts
	/// as a match.
	/// </summary>
	internal unsafe static int Contains(DStringSetProperty* self, sbyte* s)
	{
		int itemIndex = 0;
		if (0 < GetCount((DStringSet*)self))
		{
			while (true)
			{
				sbyte* entryText = GetString((DStringSet*)self, itemIndex);
				sbyte searchChar = *s;
				sbyte entryChar = *entryText;
				// A first character of s below the entry's rejects the entry at once, and one
				// above it skips the inner loop, so both move on to the next entry. For example, s
				// "ab" against entries "aa" and "ab": "aa" fails when 'b' exceeds 'a', and "ab"
				// matches through its terminator, returning 1.
				if (searchChar >= entryChar)
				{
					// textOffset is the distance from the entry to s. Stepping entryText alone then
					// reads both strings in step.
					int textOffset = (int)((byte*)s - (byte*)entryText);
					while (searchChar <= entryChar)
					{
						if (searchChar == 0)
						{
							return itemIndex;
						}
						entryText++;
						searchChar = *(entryText + textOffset);
						entryChar = *entryText;
						if (searchChar < entryChar)
						{
							break;
						}
					}
				}
				// The count is read again after each entry rather than cached.
				itemIndex++;
				if (itemIndex >= GetCount((DStringSet*)self))
				{
					break;
				}
			}
		}
		return -1;
	}

	/// <summary>
	/// Stores f as given in the int at 228.
	/// </summary>
	internal unsafe static void SetWordCache(DIndexMergeJob* self, int f)
	{
		*(int*)((byte*)self + 228) = f;
	}

	/// <summary>
	/// Unlike the 16-bit setters below, v is stored unchanged in a 32-bit field.
	/// </summary>
	internal unsafe static void SetAccentsMatter(DIndexJob* self, int v)
	{
		*(int*)((byte*)self + 3272) = v;
	}

	/// <summary>
	/// Any nonzero v is stored as 1 and zero as 0 in a 16-bit field, so 5 becomes 1.
	/// </summary>
	internal unsafe static void SetFavorLongUSPatents(DIndexJob* self, int v)
	{
		*(short*)((byte*)self + 1158) = (short)((v != 0) ? 1 : 0);
	}

	/// <summary>
	/// Same 0-or-1 normalization, at 1160.
	/// </summary>
	internal unsafe static void SetIndexFoldedFields(DIndexJob* self, int v)
	{
		*(short*)((byte*)self + 1160) = (short)((v != 0) ? 1 : 0);
	}

	internal unsafe static void SetKeepCommonWordsColumn(DIndexJob* self, int v)
	{
		*(short*)((byte*)self + 1156) = (short)((v != 0) ? 1 : 0);
	}

	/// <summary>
	/// The 16-bit flags written by these setters sit two bytes apart, from 1150 to 1160.
	/// </summary>
	internal unsafe static void SetExtraFlag(DIndexJob* self, int v)
	{
		*(short*)((byte*)self + 1150) = (short)((v != 0) ? 1 : 0);
	}

	internal unsafe static void SetRemovePunctuation(DIndexJob* self, int v)
	{
		*(short*)((byte*)self + 1154) = (short)((v != 0) ? 1 : 0);
	}

	/// <summary>
	/// Same 0-or-1 normalization, at 1152.
	/// </summary>
	internal unsafe static void SetRemoveSentenceBreaks(DIndexJob* self, int v)
	{
		*(short*)((byte*)self + 1152) = (short)((v != 0) ? 1 : 0);
	}
}
