// The native types of the engine wrapper, as the other half of a mixed assembly shows them: empty
// value types of the size the native side gives them. Every offset the code reads or writes lies
// inside its type's size; the layouts are described where the code that uses them is written.
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct ByteArrayRoot { }

/// <summary>
/// UpdateProgressInfo reads the IndexProgressInfoRoot at +4748.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 5000)]
internal struct CApiIndexJobForNet { }

[StructLayout(LayoutKind.Sequential, Size = 244)]
internal struct CNetDataSource { }

[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct DAllocHandler { }

/// <summary>
/// +0 points to the bit words, +4 holds the bit count; AllocBits rounds up to whole 32-bit words,
/// so 33 bits take 2 words, 8 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct DBitVector { }

/// <summary>
/// UpdateRequest copies +104 into the mode at +4 and +120, the last int, into the site id at +8.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 124)]
internal struct DConvertPathRequest { }

[StructLayout(LayoutKind.Sequential, Size = 424)]
internal struct DCrashHandlerInfo { }

[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct DCriticalSection { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct DDataSourceBase { }

/// <summary>
/// The 52-byte dtsExtractionOptions at +240 runs to the end: 240 + 52 = 292.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 292)]
internal struct DExtractionOptions { }

[StructLayout(LayoutKind.Sequential, Size = 44)]
internal struct DFieldSet { }

[StructLayout(LayoutKind.Sequential, Size = 1052)]
internal struct DFileConvertJob { }

[StructLayout(LayoutKind.Sequential, Size = 1032)]
internal struct DFileException { }

[StructLayout(LayoutKind.Sequential, Size = 480)]
internal struct DIndexInfo { }

[StructLayout(LayoutKind.Sequential, Size = 3276)]
internal struct DIndexJob { }

[StructLayout(LayoutKind.Sequential, Size = 232)]
internal struct DIndexMergeJob { }

[StructLayout(LayoutKind.Sequential, Size = 124)]
internal struct DIndexVerifyJob { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct DInputStreamBase { }

/// <summary>
/// AllocBuffer writes the allocated size at +0 and the buffer at +8 but leaves the count at +4 as
/// it was; 5 elements ask for 20 bytes, which MemAlloc rounds to 32.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct DIntArray { }

/// <summary>
/// +0 is the class code HandleMessage switches on; +8 to +55 is the job's own dtsErrorInfo, which
/// HandleError refills and Destroy releases.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 124)]
internal struct DJobBase { }

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct DJobThread { }

[StructLayout(LayoutKind.Sequential, Size = 296)]
internal struct DListIndexJob { }

/// <summary>
/// The inline dtsOptions fills the tail: 260 + 64 = 324.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 324)]
internal struct DOptions { }

/// <summary>
/// The dtsOutputInfo at +368 runs to +499; UpdateOutputInfo copies the ints at +500 and +504 into
/// its +4 and +8.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 508)]
internal struct DOutputBase { }

[StructLayout(LayoutKind.Sequential, Size = 3804)]
internal struct DSearchJob { }

[StructLayout(LayoutKind.Sequential, Size = 752)]
internal struct DSearchReportJob { }

/// <summary>
/// +4 engine handle, +44 to +243 the cached item, +488 its index or -1, +516 and +517 bytes
/// LoadItem clears, +516 set once ParseHiddenFields has run; strings at +452, +496 and +612, string
/// sets at +520 and +564.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 636)]
internal struct DSearchResults { }

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct DSearchResultsPtr { }

/// <summary>
/// Reserve at least doubles when it grows: appending 1 byte to 9 in a 10-byte buffer asks for 11
/// and gets 20.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct DString { }

/// <summary>
/// AssignString writes the new buffer address through the char** at +20 whenever that pointer is
/// non-zero.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct DStringProperty { }

/// <summary>
/// Only +0 to +11 are used; Add grows the pointer array from 0 to 8 slots and then doubles, so a
/// ninth string makes 16.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 44)]
internal struct DStringSet { }

[StructLayout(LayoutKind.Sequential, Size = 48)]
internal struct DStringSetProperty { }

/// <summary>
/// Capacity at +8 counts 16-bit chars; the first growth gives 16 chars (32 bytes), later ones
/// double, leaving room for the terminator.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct DWString { }

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct DataSourceHolder { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct DataSourceRoot { }

/// <summary>
/// Shares DIntArray's layout; AllocBuffer forwards to the DIntArray overload.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct DwordArray { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct IndexFileInfoRoot { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct IndexProgressInfoRoot { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct IndexStatusHandlerRoot { }

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct InputStreamHolder { }

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct JobStatusHolder { }

/// <summary>
/// The two 4-byte roots at +4064 and +4068 are the last eight bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4072)]
internal struct NetSearchJob { }

[StructLayout(LayoutKind.Sequential, Size = 64)]
internal struct NumImage { }

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct OptionsHolder { }

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct SearchFilterHolder { }

[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct SearchJobStatus { }

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct SearchResultsHolder { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct SearchResultsItemRoot { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct SearchStatusHandler2Root { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct SearchStatusHandlerRoot { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct StreamRoot { }

/// <summary>
/// Shares DIntArray's layout, as DwordArray does.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct UIntArray { }

[StructLayout(LayoutKind.Sequential, Size = 21)]
internal struct dtsBookMark { }

[StructLayout(LayoutKind.Sequential, Size = 2162)]
internal struct dtsContainerItemInfo { }

[StructLayout(LayoutKind.Sequential, Size = 368)]
internal struct dtsCrashHandlerInfo { }

[StructLayout(LayoutKind.Sequential, Size = 48)]
internal struct dtsDataSource { }

[StructLayout(LayoutKind.Sequential, Size = 74)]
internal struct dtsDataSourceFileInfo { }

[StructLayout(LayoutKind.Sequential, Size = 476)]
internal struct dtsEngineFunctions { }

/// <summary>
/// HandleError copies the five text pointers from +8 to +24 one by one, adds one to +36 and sets
/// +44 to 1.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 48)]
internal struct dtsErrorInfo { }

[StructLayout(LayoutKind.Sequential, Size = 52)]
internal struct dtsExtractionOptions { }

[StructLayout(LayoutKind.Sequential, Size = 7)]
internal struct dtsFileDate { }

[StructLayout(LayoutKind.Sequential, Size = 1622)]
internal struct dtsFileInfo { }

[StructLayout(LayoutKind.Sequential, Size = 32)]
internal struct dtsFileMapEntry { }

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct dtsHitLocation { }

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct dtsIndexCache { }

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct dtsIndexCacheOptions { }

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct dtsIndexCacheStatus { }

[StructLayout(LayoutKind.Sequential, Size = 452)]
internal struct dtsIndexInfo { }

[StructLayout(LayoutKind.Sequential, Size = 1024)]
internal struct dtsIndexJob { }

/// <summary>
/// CopyInfo copies all 144 bytes, then repoints +16 and +24 into its own rooms.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 144)]
internal struct dtsIndexProgressInfo { }

[StructLayout(LayoutKind.Sequential, Size = 94)]
internal struct dtsInputStream { }

[StructLayout(LayoutKind.Sequential, Size = 154)]
internal struct dtsInputStreamReader { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct dtsJobOptions { }

[StructLayout(LayoutKind.Sequential, Size = 48)]
internal struct dtsMapHitsJob { }

[StructLayout(LayoutKind.Sequential, Size = 48)]
internal struct dtsMergeStatusInfo { }

[StructLayout(LayoutKind.Sequential, Size = 32)]
internal struct dtsMessage { }

[StructLayout(LayoutKind.Sequential, Size = 64)]
internal struct dtsOptions { }

/// <summary>
/// Clear frees +12 and zeroes it, so a second Clear frees nothing, since MemFree ignores null.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 132)]
internal struct dtsOutputInfo { }

[StructLayout(LayoutKind.Sequential, Size = 14)]
internal struct dtsRecognitionSignature { }

[StructLayout(LayoutKind.Sequential, Size = 795)]
internal struct dtsRetrievedFile { }

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct dtsRetrievedFileTable { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct dtsSearchFilter { }

[StructLayout(LayoutKind.Sequential, Size = 3194)]
internal struct dtsSearchJob { }

[StructLayout(LayoutKind.Sequential, Size = 56)]
internal struct dtsSearchProgressInfo { }

[StructLayout(LayoutKind.Sequential, Size = 152)]
internal struct dtsSearchReportJob { }

[StructLayout(LayoutKind.Sequential, Size = 44)]
internal struct dtsSearchResults { }

/// <summary>
/// Embedded at DSearchResults +44, so the doc-info text pointer at DSearchResults +207 is the
/// item's +163.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 200)]
internal struct dtsSearchResultsItem { }

[StructLayout(LayoutKind.Sequential, Size = 37)]
internal struct dtsTextBlock { }

[StructLayout(LayoutKind.Sequential, Size = 32)]
internal struct dtsVerifyStatusInfo { }

[StructLayout(LayoutKind.Sequential, Size = 247)]
internal struct dtsViewerInfo { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct dtsWordListBuilder { }

namespace std
{
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Exception_ptr { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct _Iterator_base12 { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct _Container_base12 { }

	[StructLayout(LayoutKind.Sequential, Size = 1)]
	internal struct hd { }

	[StructLayout(LayoutKind.Sequential, Size = 1)]
	internal struct ie { }

	[StructLayout(LayoutKind.Sequential, Size = 1)]
	internal struct ik { }
}

namespace InternalApiIndexJob
{
	[StructLayout(LayoutKind.Sequential, Size = 704)]
	internal struct CJobStatus { }

	/// <summary>
	/// 144 + 138 + 138 = 420; KeepText copies each text into its 138-byte room with SafeCopyString
	/// and repoints the field there, or leaves 0 for a null text.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 420)]
	internal struct CIndexProgressWithBuffers { }

	/// <summary>
	/// 48 + 84 = 132; the index path pointer at +8 is repointed to the room at +48.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 132)]
	internal struct CMergeStatusWithBuffers { }

	/// <summary>
	/// 32 + 100 = 132; the index path pointer at +8 is repointed to the room at +32.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 132)]
	internal struct CVerifyStatusWithBuffers { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct CApiIndexJob { }

	[StructLayout(LayoutKind.Sequential, Size = 1788)]
	internal struct CInputStreamMaker { }
}
