/*
 * Gives native-style structures their behaviour through raw byte offsets. Holders keep an object
 * pointer at offset 0 and an owns byte at offset 4, and free the held search results or filter
 * only while that byte is set. Results objects carry an engine handle at offset 4, which most
 * result helpers pass straight to a dtsSR_ call; filter objects keep their handle at offset 0 for
 * the dtsSF_ calls. Versioned structures are copied through CopySized-style logic that moves only
 * as many bytes as both sides declare and keeps the destination's own size field. Stream and file
 * sizes live in a 64-bit field with a 32-bit copy that reads 0 when the value does not fit.
 */
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{

/// <summary>
/// A holder keeps the object pointer at offset 0 and an owns flag at byte 4. The object is freed
/// only while the flag is set. The pointer is cleared before DestroySearchResults and delete run,
/// so the holder never points at a freed object.
/// </summary>
internal static void DestroySearchResultsHolder(SearchResultsHolder* holder) {
    if (*((byte*)holder + 4) != 0) {
        DSearchResults* p = (DSearchResults*)*(int*)holder;
        *(int*)holder = 0;
        // A null pointer with the owns byte set is allowed and is simply skipped.
        if (p != null) {
            DestroySearchResults(p);
            delete(p);
        }
    }
    *(int*)holder = 0;
    *((sbyte*)holder + 4) = 0;
}

/// <summary>
/// Behaves exactly like DestroySearchResultsHolder: an owned object is freed, and the holder ends
/// with pointer 0 and owns 0, so a later Destroy or Assign on it finds nothing to free.
/// </summary>
internal static void FinalizeSearchResultsHolder(SearchResultsHolder* holder) {
    if (*((byte*)holder + 4) != 0) {
        DSearchResults* p = (DSearchResults*)*(int*)holder;
        *(int*)holder = 0;
        if (p != null) {
            DestroySearchResults(p);
            delete(p);
        }
    }
    *(int*)holder = 0;
    *((sbyte*)holder + 4) = 0;
}

/// <summary>
/// Takes ownership of p. The previous object is destroyed and deleted only if it was owned, and p
/// is then stored with the owns byte set exactly when p is non-null. Passing the pointer already
/// held skips everything, so an owned object is never freed while being re-stored. Example: holding
/// owned A and assigning B frees A and leaves pointer B, owns 1; assigning null next frees B and
/// leaves pointer 0, owns 0.
/// </summary>
internal static SearchResultsHolder* AssignSearchResults(SearchResultsHolder* holder, DSearchResults* p) {
    DSearchResults* current = (DSearchResults*)*(int*)holder;
    if (p != current) {
        if (*((byte*)holder + 4) != 0) {
            *(int*)holder = 0;
            if (current != null) {
                DestroySearchResults(current);
                delete(current);
            }
        }
        *((sbyte*)holder + 4) = 0;
        *(int*)holder = (int)p;
        *((sbyte*)holder + 4) = (sbyte)(p != null ? 1 : 0);
    }
    // Returns the holder itself, unlike ResetSearchResults, which returns the new object pointer.
    return holder;
}

/// <summary>
/// GetSearchResults and DerefSearchResults both read only the pointer field and leave ownership
/// unchanged; the result may be null.
/// </summary>
internal static DSearchResults* GetSearchResults(SearchResultsHolder* holder) {
    return (DSearchResults*)*(int*)holder;
}

internal static DSearchResults* DerefSearchResults(SearchResultsHolder* holder) {
    return (DSearchResults*)*(int*)holder;
}

/// <summary>
/// The holder is zeroed first so that ResetSearchFilter sees owns 0 and does not free whatever the
/// uninitialized fields held. If p is null, Reset returns at once because p matches the zeroed
/// pointer, which leaves an empty holder.
/// </summary>
internal static SearchFilterHolder* InitSearchFilterHolder(SearchFilterHolder* holder, dtsSearchFilter* p) {
    *((sbyte*)holder + 4) = 0;
    *(int*)holder = 0;
    ResetSearchFilter(holder, p);
    return holder;
}

/// <summary>
/// Releases an owned filter in two steps: first its engine handle through dtsSF_Free, then the
/// wrapper through delete. It ends with pointer 0 and owns 0 whether or not the filter was owned.
/// </summary>
internal static void DestroySearchFilterHolder(SearchFilterHolder* holder) {
    if (*((byte*)holder + 4) != 0) {
        dtsSearchFilter* p = (dtsSearchFilter*)*(int*)holder;
        *(int*)holder = 0;
        if (p != null) {
            uint handle = (uint)*(int*)p;
            if (handle != 0u) {
                *(int*)p = 0;
                dtsSF_Free(handle);
            }
            delete(p);
        }
    }
    *(int*)holder = 0;
    *((sbyte*)holder + 4) = 0;
}

internal static dtsSearchFilter* GetSearchFilter(SearchFilterHolder* holder) {
    return (dtsSearchFilter*)*(int*)holder;
}

/// <summary>
/// Frees the old filter's engine handle before deleting the wrapper. The handle is zeroed first so
/// a second free sees 0 and skips the call. Passing the held pointer again changes nothing.
/// </summary>
internal static dtsSearchFilter* ResetSearchFilter(SearchFilterHolder* holder, dtsSearchFilter* p) {
    if (p == (dtsSearchFilter*)*(int*)holder) {
        return p;
    }
    // If the holder only borrowed the old filter, that filter is dropped without its handle or
    // wrapper being freed.
    if (*((byte*)holder + 4) != 0) {
        dtsSearchFilter* old = (dtsSearchFilter*)*(int*)holder;
        *(int*)holder = 0;
        if (old != null) {
            uint handle = (uint)*(int*)old;
            if (handle != 0u) {
                *(int*)old = 0;
                dtsSF_Free(handle);
            }
            delete(old);
        }
    }
    *((sbyte*)holder + 4) = 0;
    *(int*)holder = (int)p;
    *((sbyte*)holder + 4) = (sbyte)(p != null ? 1 : 0);
    return p;
}

/// <summary>
/// Unlike the other Init helpers, this one frees nothing and checks nothing. The old fields are
/// overwritten, and the holder owns p whenever p is non-null.
/// </summary>
internal static DataSourceHolder* InitDataSourceHolder(DataSourceHolder* holder, DDataSourceBase* p) {
    *((sbyte*)holder + 4) = 0;
    *(int*)holder = (int)p;
    *((sbyte*)holder + 4) = (sbyte)(p != null ? 1 : 0);
    return holder;
}

/// <summary>
/// IsDataSourceEmpty and IsDataSourceMissing give the same answer: true when the pointer field is
/// 0. The owns byte is not consulted, and the U1 marshalling returns the bool as a single byte.
/// </summary>
[return: MarshalAs(UnmanagedType.U1)]
internal static bool IsDataSourceEmpty(DataSourceHolder* holder) {
    return *(int*)holder == 0;
}

[return: MarshalAs(UnmanagedType.U1)]
internal static bool IsDataSourceMissing(DataSourceHolder* holder) {
    return *(int*)holder == 0;
}

/// <summary>
/// Bit 0 of flags decides whether the memory itself is released. Without that bit only
/// DestroySearchResults runs, leaving the storage for the caller.
/// </summary>
internal static void* DeleteSearchResults(DSearchResults* results, uint flags) {
    DestroySearchResults(results);
    if ((flags & 1u) != 0u) {
        delete(results);
    }
    return results;
}

/// <summary>
/// Same ownership rule as AssignSearchResults: passing the held pointer again changes nothing.
/// </summary>
internal static DSearchResults* ResetSearchResults(SearchResultsHolder* holder, DSearchResults* p) {
    if (p == (DSearchResults*)*(int*)holder) {
        return p;
    }
    // A borrowed old object is dropped as is; only an owned one goes through DestroySearchResults
    // and delete.
    if (*((byte*)holder + 4) != 0) {
        DSearchResults* old = (DSearchResults*)*(int*)holder;
        *(int*)holder = 0;
        if (old != null) {
            DestroySearchResults(old);
            delete(old);
        }
    }
    *((sbyte*)holder + 4) = 0;
    *(int*)holder = (int)p;
    *((sbyte*)holder + 4) = (sbyte)(p != null ? 1 : 0);
    // Returns the new object pointer, which is null when the holder was emptied.
    return p;
}

/// <summary>
/// Detaches the held pointer without freeing it. After this the holder never releases that object,
/// so whoever keeps the pointer has to.
/// </summary>
internal static void ClearSearchResultsHolder(SearchResultsHolder* holder) {
    *((sbyte*)holder + 4) = 0;
    *(int*)holder = 0;
}

/// <summary>
/// Mirrors DestroySearchFilterHolder step for step.
/// </summary>
internal static void FinalizeSearchFilterHolder(SearchFilterHolder* holder) {
    if (*((byte*)holder + 4) != 0) {
        dtsSearchFilter* p = (dtsSearchFilter*)*(int*)holder;
        *(int*)holder = 0;
        if (p != null) {
            uint handle = (uint)*(int*)p;
            if (handle != 0u) {
                *(int*)p = 0;
                dtsSF_Free(handle);
            }
            delete(p);
        }
    }
    *(int*)holder = 0;
    *((sbyte*)holder + 4) = 0;
}

/// <summary>
/// Same detach-without-free as ClearSearchResultsHolder, applied to a filter holder.
/// </summary>
internal static void ClearSearchFilterHolder(SearchFilterHolder* holder) {
    *((sbyte*)holder + 4) = 0;
    *(int*)holder = 0;
}

/// <summary>
/// Same detach-without-free for a data source holder.
/// </summary>
internal static void ClearDataSourceHolder(DataSourceHolder* holder) {
    *((sbyte*)holder + 4) = 0;
    *(int*)holder = 0;
}

/// <summary>
/// Frees the engine handle whenever it is non-zero, but deletes the wrapper only when bit 0 of
/// flags is set. With flags 0 the wrapper memory stays with its owner, holding handle 0. The same
/// pointer is returned either way.
/// </summary>
internal static void* DeleteSearchFilter(dtsSearchFilter* filter, uint flags) {
    uint handle = (uint)*(int*)filter;
    if (handle != 0u) {
        *(int*)filter = 0;
        dtsSF_Free(handle);
    }
    if ((flags & 1u) != 0u) {
        delete(filter);
    }
    return filter;
}

/// <summary>
/// The int at offset 488 is set to -1 before sorting, so GetCachedItemIndex reports -1 until a new
/// index is stored. The sort itself runs on the engine handle at offset 4. SortResults performs the
/// same sort without touching offset 488.
/// </summary>
internal static void SortSearchResults(DSearchResults* results, int flags, sbyte* userField) {
    *(int*)((byte*)results + 488) = -1;
    dtsSR_Sort(*(int*)((byte*)results + 4), flags, userField);
}

/// <summary>
/// FreeSearchFilter and DestroySearchFilter both free the handle once and zero it, leaving the
/// wrapper memory alone. A handle of 0 means no call is made.
/// </summary>
internal static void FreeSearchFilter(dtsSearchFilter* filter) {
    uint handle = (uint)*(int*)filter;
    if (handle != 0u) {
        *(int*)filter = 0;
        dtsSF_Free(handle);
    }
}

internal static void DestroySearchFilter(dtsSearchFilter* filter) {
    uint handle = (uint)*(int*)filter;
    if (handle != 0u) {
        *(int*)filter = 0;
        dtsSF_Free(handle);
    }
}

/// <summary>
/// Writes the text form of value into the image's own storage and returns the same pointer, so the
/// caller reads the text from image.
/// </summary>
internal static NumImage* FormatNumber(NumImage* image, long value) {
    I64_to_A(value, (sbyte*)image, 64, 10);
    return image;
}

/// <summary>
/// MakeReport and the other one-line result helpers below pass the engine handle at offset 4
/// straight to the matching dtsSR_ call and return its result unchanged.
/// </summary>
internal static void MakeReport(dtsSearchResults* results, dtsSearchReportJob* reportJob) {
    dtsSR_MakeReport(*(int*)((byte*)results + 4), reportJob);
}

/// <summary>
/// Turns a bit number into the int that holds it and a one-bit mask inside that int, at 32 bits per
/// int. The bit count is at offset 4, and any bit outside 0 to count-1 is mapped to bit 0 instead
/// of being rejected. Example with count 64: bit 37 gives element 1 and shift 5, so the mask is 2
/// &lt;&lt; 4 = 32; bit 70 gives element 0 and mask 1.
/// </summary>
internal static void GetBitPosition(DBitVector* vector, int bit, int* arrayElement, int* mask) {
    if (bit >= *(int*)((byte*)vector + 4) || bit < 0) {
        bit = 0;
    }
    *arrayElement = bit / 32;
    int shift = bit % 32;
    // Shifts 0 and 1 are spelled out. For higher shifts, 2 << (shift - 1) equals 1 << shift; for
    // example, shift 31 gives 0x80000000, which is negative as an int.
    if (shift == 0) {
        *mask = 1;
    } else if (shift == 1) {
        *mask = 2;
    } else {
        *mask = 2 << shift - 1;
    }
}

/// <summary>
/// The storage pointer at offset 0 is deleted and zeroed only when set. The count at offset 4 is
/// always reset, leaving an empty vector.
/// </summary>
internal static void FreeBitVector(DBitVector* vector) {
    uint bits = (uint)*(int*)vector;
    if (bits != 0u) {
        delete((void*)bits);
        *(int*)vector = 0;
    }
    *(int*)((byte*)vector + 4) = 0;
}

/// <summary>
/// Both fields are zeroed before AllocBits runs, so AllocBits starts from an empty vector.
/// </summary>
internal static DBitVector* InitBitVector(DBitVector* vector, int count) {
    *(int*)vector = 0;
    *(int*)((byte*)vector + 4) = 0;
    AllocBits(vector, count);
    return vector;
}

internal static void SetConvertOption(DFileConvertJob* job, int value) {
    *(int*)((byte*)job + 712) = value;
}

internal static void* UrlEncodeItem(dtsSearchResults* results, int item, int maxLen, int flags) {
    return dtsSR_UrlEncodeItem2(*(int*)((byte*)results + 4), item, maxLen, flags);
}

/// <summary>
/// Reads the index cached at offset 488, which SortSearchResults sets to -1.
/// </summary>
internal static int GetCachedItemIndex(DSearchResults* results) {
    return *(int*)((byte*)results + 488);
}

internal static sbyte* GetStringValue(DStringProperty* property) {
    return (sbyte*)*(int*)((byte*)property + 12);
}

internal static int GetArrayCount(DIntArray* array) {
    return *(int*)((byte*)array + 4);
}

/// <summary>
/// Releases the buffer through DeleteArray and zeroes the buffer pointer and both count fields,
/// leaving the array empty.
/// </summary>
internal static void ClearArray(DIntArray* array) {
    uint buffer = (uint)*(int*)((byte*)array + 8);
    if (buffer != 0u) {
        DeleteArray(buffer);
        *(int*)((byte*)array + 8) = 0;
    }
    *(int*)array = 0;
    *(int*)((byte*)array + 4) = 0;
}

/// <summary>
/// All fields are cleared before AllocBuffer runs. A requested size below 1 is raised to 1.
/// </summary>
internal static DIntArray* InitArray(DIntArray* array, int aSize) {
    *(int*)array = 0;
    *(int*)((byte*)array + 4) = 0;
    *(int*)((byte*)array + 8) = 0;
    *(int*)((byte*)array + 16) = 0;
    *(int*)((byte*)array + 20) = 0;
    *((sbyte*)array + 24) = 0;
    if (aSize < 1) {
        aSize = 1;
    }
    AllocBuffer(array, aSize);
    return array;
}

/// <summary>
/// Only the address is kept, at offset 20; the string is not copied, so the pointed-to storage must
/// outlive its use here.
/// </summary>
internal static void SetValueSource(DStringProperty* property, sbyte** valuePointer) {
    *(int*)((byte*)property + 20) = (int)valuePointer;
}

/// <summary>
/// These Default callbacks do nothing; DefaultQuery below returns 0.
/// </summary>
internal static void DefaultOutputBegin(DOutputBase* output) {
}

internal static void DefaultOutputEnd(DOutputBase* output) {
}

internal static void DefaultOutputWrite(DOutputBase* output, int b, sbyte* s, sbyte* c, sbyte* p) {
}

internal static void DefaultOutputText(DOutputBase* output, sbyte* s, int i) {
}

internal static void DefaultOutputFlag(DOutputBase* output, int b) {
}

internal static void DefaultIndexProgress(DIndexJob* job, dtsIndexProgressInfo* info) {
}

internal static DDataSourceBase* GetDataSource(DataSourceHolder* holder) {
    return (DDataSourceBase*)*(int*)holder;
}

internal static void DefaultVerifyProgress(DIndexVerifyJob* job, dtsVerifyStatusInfo* info) {
}

internal static void DefaultMergeProgress(DIndexMergeJob* job, dtsMergeStatusInfo* info) {
}

/// <summary>
/// Only refreshes the counts through UpdateCounts; no other field is changed here.
/// </summary>
internal static void ClearHitLongPaths(DSearchResults* results) {
    UpdateCounts(results);
}

/// <summary>
/// The engine handle is allocated on the first call, while offset 0 is still 0, and reused after
/// that. The result is whatever dtsSF_AddIndex returns.
/// </summary>
internal static int AddIndexToFilter(dtsSearchFilter* filter, sbyte* indexPath) {
    if (*(int*)filter == 0) {
        *(int*)filter = dtsSF_Alloc();
    }
    return dtsSF_AddIndex(*(int*)filter, indexPath);
}

internal static void* GetFilterHandle(dtsSearchFilter* filter) {
    return (void*)*(int*)filter;
}

/// <summary>
/// Stores a fresh dtsSF_Alloc handle in the first field, where AddIndexToFilter and GetFilterHandle
/// read it.
/// </summary>
internal static dtsSearchFilter* InitSearchFilter(dtsSearchFilter* filter) {
    *(int*)filter = dtsSF_Alloc();
    return filter;
}

internal static void* GetResultsHandle(dtsSearchResults* results) {
    return (void*)*(int*)((byte*)results + 4);
}

internal static void DefaultSearchProgress(DSearchJob* job, dtsSearchProgressInfo* info) {
}

internal static void DefaultFoundFile(DSearchJob* job, sbyte* fileName, int fileNameLen, int isContainerItem) {
}

internal static void DefaultSearchError(DSearchJob* job, sbyte* errorMsg) {
}

internal static void DefaultSearchReport(DSearchJob* job, int reportType, int objNumber, sbyte* filename, int lineNumber, dtsSearchResultsItem* item) {
}

internal static void DefaultJobCheck(DJobBase* job) {
}

/// <summary>
/// AddField stores each name and its value as neighbouring entries, so names sit only at even
/// indexes and the scan steps by 2. Names match regardless of case through _stricmp. Example:
/// entries title, 5, author, 7 give index 2 for AUTHOR and -1 for a missing name. The count is
/// re-read on every pass, and an empty set returns -1 at once.
/// </summary>
internal static int FindFieldIndex(DFieldSet* fieldSet, sbyte* fieldName) {
    int index = 0;
    if (0 < GetCount((DStringSet*)fieldSet)) {
        do {
            if (_stricmp(fieldName, GetString((DStringSet*)fieldSet, index)) == 0) {
                return index;
            }
            index += 2;
        } while (index < GetCount((DStringSet*)fieldSet));
    }
    return -1;
}

/// <summary>
/// The name goes in first and the value right after it, which is the pairing FindFieldIndex relies
/// on.
/// </summary>
internal static void AddField(DFieldSet* fieldSet, sbyte* name, int value) {
    Add((DStringSet*)fieldSet, name, -1);
    Add((DStringSet*)fieldSet, value);
}

internal static DFieldSet* InitFieldSet(DFieldSet* fieldSet) {
    Init((DStringSet*)fieldSet);
    return fieldSet;
}

internal static void GetStringSetItem(DStringSetProperty* property, int i, DString* dest) {
    Assign(dest, GetString((DStringSet*)property, i));
}

/// <summary>
/// Runs the same even-index, case-insensitive scan as FindFieldIndex, over a string-set property.
/// </summary>
internal static int FindStringSetItem(DStringSetProperty* property, sbyte* fn) {
    int index = 0;
    if (0 < GetCount((DStringSet*)property)) {
        do {
            if (_stricmp(fn, GetString((DStringSet*)property, index)) == 0) {
                return index;
            }
            index += 2;
        } while (index < GetCount((DStringSet*)property));
    }
    return -1;
}

/// <summary>
/// Only records the new buffer at offset 20. The active buffer at offset 8 stays in use until
/// SwapInPendingBuffer runs.
/// </summary>
internal static void SetPendingBuffer(DIntArray* array, int* buffer) {
    *(int*)((byte*)array + 20) = (int)buffer;
}

/// <summary>
/// Releases only the buffer; both counts keep their values, unlike ClearArray.
/// </summary>
internal static void FreeArrayBuffer(DIntArray* array) {
    uint buffer = (uint)*(int*)((byte*)array + 8);
    if (buffer != 0u) {
        DeleteArray(buffer);
        *(int*)((byte*)array + 8) = 0;
    }
}

/// <summary>
/// Frees the active buffer, moves the pending one from offset 20 to offset 8, and records aSize at
/// offset 0. The pending slot is cleared, so a second swap installs null instead of the same buffer
/// again. The count at offset 4 is not changed here.
/// </summary>
internal static void SwapInPendingBuffer(DIntArray* array, int aSize) {
    uint buffer = (uint)*(int*)((byte*)array + 8);
    if (buffer != 0u) {
        DeleteArray(buffer);
        *(int*)((byte*)array + 8) = 0;
    }
    *(int*)((byte*)array + 8) = *(int*)((byte*)array + 20);
    *(int*)((byte*)array + 20) = 0;
    *(int*)array = aSize;
}

internal static void* GetSelections(dtsSearchResults* results) {
    return dtsSR_GetSelections(*(int*)((byte*)results + 4));
}

internal static sbyte* GetStringSetItem(DStringSetProperty* property, int i) {
    return GetString((DStringSet*)property, i);
}

internal static int GetDocInfoStrings(dtsSearchResults* results, int item, sbyte* buffer, int bufferSize) {
    return dtsSR_GetDocInfoStrings(*(int*)((byte*)results + 4), item, buffer, bufferSize);
}

internal static int GetDocInfo(dtsSearchResults* results, int item, dtsSearchResultsItem* resultItem) {
    return dtsSR_GetDocInfo(*(int*)((byte*)results + 4), item, resultItem);
}

/// <summary>
/// Counts are fetched from the engine only while the loaded flag at offset 24 is 0. The three
/// counts land at offsets 12, 16 and 20, and the two search flags at 36 and 40. After that the
/// cached value at offset 12 is returned without another engine call.
/// </summary>
internal static int GetDocCount(dtsSearchResults* results) {
    if (*(int*)((byte*)results + 24) == 0) {
        dtsSR_GetCounts(*(int*)((byte*)results + 4), (int*)((byte*)results + 12), (int*)((byte*)results + 16), (int*)((byte*)results + 20));
        dtsSR_GetSearchFlags(*(int*)((byte*)results + 4), (int*)((byte*)results + 36), (int*)((byte*)results + 40));
    }
    *(int*)((byte*)results + 24) = 1;
    return *(int*)((byte*)results + 12);
}

internal static void* MakePdfWebHighlightFile(dtsSearchResults* results, int item, sbyte* tempFilename) {
    return dtsSR_MakePdfWebHighlightFile(*(int*)((byte*)results + 4), item, tempFilename);
}

/// <summary>
/// Performs the same fetch as GetDocCount, but a non-zero forceUpdate refreshes the cached counts
/// even when the flag at offset 24 is already set.
/// </summary>
internal static void UpdateCounts(dtsSearchResults* results, int forceUpdate) {
    if (forceUpdate != 0 || *(int*)((byte*)results + 24) == 0) {
        dtsSR_GetCounts(*(int*)((byte*)results + 4), (int*)((byte*)results + 12), (int*)((byte*)results + 16), (int*)((byte*)results + 20));
        dtsSR_GetSearchFlags(*(int*)((byte*)results + 4), (int*)((byte*)results + 36), (int*)((byte*)results + 40));
    }
    *(int*)((byte*)results + 24) = 1;
}

internal static int GetStringLength(DString* str) {
    return *(int*)((byte*)str + 8);
}

internal static void GetSearchRequest(dtsSearchResults* results, sbyte* dest, int maxLen) {
    dtsSR_GetSearchRequest(*(int*)((byte*)results + 4), dest, maxLen);
}

/// <summary>
/// The handle at offset 4 is released only when the flag at offset 8 is set, so a borrowed handle
/// is just forgotten. Every field from offset 4 to offset 40 is then zeroed, including the loaded
/// flag.
/// </summary>
internal static void FreeSearchResultsHandle(dtsSearchResults* results) {
    if (*(int*)((byte*)results + 8) != 0) {
        dtsSR_Free(*(int*)((byte*)results + 4));
    }
    *(int*)((byte*)results + 4) = 0;
    *(int*)((byte*)results + 8) = 0;
    *(int*)((byte*)results + 12) = 0;
    *(int*)((byte*)results + 16) = 0;
    *(int*)((byte*)results + 20) = 0;
    *(int*)((byte*)results + 24) = 0;
    *(int*)((byte*)results + 28) = 0;
    *(int*)((byte*)results + 32) = 0;
    *(int*)((byte*)results + 36) = 0;
    *(int*)((byte*)results + 40) = 0;
}

internal static void SortResults(dtsSearchResults* results, int flags, sbyte* userField) {
    dtsSR_Sort(*(int*)((byte*)results + 4), flags, userField);
}

/// <summary>
/// Zeroes the same ten fields as FreeSearchResultsHandle without calling dtsSR_Free.
/// </summary>
internal static void ClearSearchResultsFields(dtsSearchResults* results) {
    *(int*)((byte*)results + 4) = 0;
    *(int*)((byte*)results + 8) = 0;
    *(int*)((byte*)results + 12) = 0;
    *(int*)((byte*)results + 16) = 0;
    *(int*)((byte*)results + 20) = 0;
    *(int*)((byte*)results + 24) = 0;
    *(int*)((byte*)results + 28) = 0;
    *(int*)((byte*)results + 32) = 0;
    *(int*)((byte*)results + 36) = 0;
    *(int*)((byte*)results + 40) = 0;
}

internal static void DefaultMessage(DJobBase* job, dtsMessage* info) {
}

internal static void DefaultNotify(DJobBase* job, int messageType, sbyte* path, sbyte* p1, sbyte* p2) {
}

internal static int DefaultQuery(DJobBase* job, int messageType, sbyte* path, sbyte* p1, sbyte* p2) {
    return 0;
}

/// <summary>
/// Copies at most maxLen - 1 characters and then a terminator. Example with maxLen 4 and source
/// abcdef: three characters are copied and the fourth byte is 0. A null dest writes nothing; a null
/// source writes an empty string only when maxLen is above 0.
/// </summary>
internal static void SafeCopyString(sbyte* dest, sbyte* source, int maxLen) {
    if (source != null) {
        if (dest != null) {
            sbyte ch = *source;
            if (ch != 0) {
                do {
                    // remaining holds the value from before the decrement, so the loop stops while
                    // one byte is still free for the terminator.
                    int remaining = maxLen;
                    maxLen--;
                    if (remaining <= 1) {
                        break;
                    }
                    *dest = ch;
                    dest++;
                    source++;
                    ch = *source;
                } while (ch != 0);
            }
            *dest = 0;
        }
    } else if (dest != null && maxLen > 0) {
        *dest = 0;
    }
}

/// <summary>
/// CopyBookMark and the other fixed-size copies below move a set number of bytes and read no size
/// field. memmove also copies correctly when source and dest overlap.
/// </summary>
internal static dtsBookMark* CopyBookMark(dtsBookMark* dest, dtsBookMark* source) {
    memmove(dest, source, 21u);
    return dest;
}

/// <summary>
/// The text length at offset 0 is clamped to the destination capacity at offset 4 before bytes move
/// between the buffers whose pointers sit at offset 8. Example: length 100 into capacity 64 copies
/// 64 bytes and stores 64. The 21 bytes at offset 12 and the int at offset 33 are copied whole, but
/// the buffer pointers themselves are not.
/// </summary>
internal static void CopyTextBlock(dtsTextBlock* dest, dtsTextBlock* source) {
    int length = *(int*)source;
    int capacity = *(int*)((byte*)dest + 4);
    if (length > capacity) {
        length = capacity;
    }
    if (length > 0) {
        memmove((void*)*(int*)((byte*)dest + 8), (void*)*(int*)((byte*)source + 8), (uint)length);
    }
    *(int*)dest = length;
    *(int*)((byte*)dest + 33) = *(int*)((byte*)source + 33);
    memmove((byte*)dest + 12, (byte*)source + 12, 21u);
}

/// <summary>
/// Copies through CopySized, which uses 74 as the size of a structure whose size field is 0.
/// </summary>
internal static dtsInputStream* CopyInputStream(dtsInputStream* dest, dtsInputStream* source) {
    CopySized(dest, source, 74);
    return dest;
}

/// <summary>
/// The full size goes in the 64-bit field at offset 86. The 32-bit field at offset 8 gets the same
/// value when it fits and 0 otherwise. Example: 3000000000 stores 0 at offset 8, while 1000 stores
/// 1000 in both fields.
/// </summary>
internal static void SetInputStreamSize(dtsInputStream* stream, long size) {
    *(long*)((byte*)stream + 86) = size;
    if (size > int.MaxValue) {
        *(int*)((byte*)stream + 8) = 0;
    } else {
        *(int*)((byte*)stream + 8) = (int)size;
    }
}

/// <summary>
/// Reports 1 whatever stream is passed.
/// </summary>
internal static int IsInputStreamAvailable(dtsInputStream* stream) {
    return 1;
}

internal static dtsFileInfo* CopyFileInfo(dtsFileInfo* dest, dtsFileInfo* source) {
    CopySized(dest, source, 1622);
    return dest;
}

/// <summary>
/// Nothing changes when the type id is the same. A missing or empty type name is replaced by the
/// text FileTypeDetail returns for the id, limited to 39 characters.
/// </summary>
internal static void SetFileType(dtsFileInfo* info, int aTypeId, sbyte* aTypeName) {
    if (*(ushort*)((byte*)info + 1554) != aTypeId) {
        *(short*)((byte*)info + 1554) = (short)aTypeId;
        if (aTypeName != null && *aTypeName != 0) {
            SafeCopyString((sbyte*)info + 1558, aTypeName, 40);
        } else {
            SafeCopyString((sbyte*)info + 1558, FileTypeDetail(aTypeId), 40);
        }
    }
}

internal static dtsRecognitionSignature* CopyRecognitionSignature(dtsRecognitionSignature* dest, dtsRecognitionSignature* source) {
    memmove(dest, source, 14u);
    return dest;
}

internal static dtsViewerInfo* CopyViewerInfo(dtsViewerInfo* dest, dtsViewerInfo* source) {
    memmove(dest, source, 247u);
    return dest;
}

/// <summary>
/// The description buffer at offset 46 and the name buffer at offset 4 each take up to 39
/// characters plus a terminator.
/// </summary>
internal static void SetViewerDescription(dtsViewerInfo* info, sbyte* s) {
    SafeCopyString((sbyte*)info + 46, s, 40);
}

internal static void SetViewerName(dtsViewerInfo* info, sbyte* s) {
    SafeCopyString((sbyte*)info + 4, s, 40);
}

/// <summary>
/// After the sized copy, the size is settled separately. A source whose size field is below 2162
/// has no 64-bit size, so its 32-bit size at offset 2134 is used; otherwise the 64-bit size at
/// offset 2154 wins unless it is 0. The 64-bit field is written only into a destination large
/// enough to hold it. Example: a 64-bit size of 5000000000 gives 0 in the 32-bit field.
/// </summary>
internal static dtsContainerItemInfo* CopyContainerItemInfo(dtsContainerItemInfo* dest, dtsContainerItemInfo* source) {
    CopySized(dest, source, 2162);
    long size;
    // The uint cast makes a size field of 0 count as small, so that case takes the 32-bit path.
    if ((uint)*(int*)((byte*)source + 1602) < 2162u) {
        size = *(int*)((byte*)source + 2134);
    } else {
        long size64 = *(long*)((byte*)source + 2154);
        if (size64 != 0L) {
            size = size64;
        } else {
            size = *(int*)((byte*)source + 2134);
        }
    }
    if ((uint)*(int*)((byte*)dest + 1602) >= 2162u) {
        *(long*)((byte*)dest + 2154) = size;
    }
    // The 32-bit field holds 0 when the size does not fit in it.
    if (size <= int.MaxValue) {
        *(int*)((byte*)dest + 2134) = (int)size;
    } else {
        *(int*)((byte*)dest + 2134) = 0;
    }
    return dest;
}

/// <summary>
/// The stream is copied into the reader at offset 4 with the same sized copy as CopyInputStream,
/// and the read position at offset 146 starts at 0.
/// </summary>
internal static void InitInputStreamReader(dtsInputStreamReader* reader, dtsInputStream* aStream) {
    CopySized((dtsInputStream*)((byte*)reader + 4), aStream, 74);
    *(long*)((byte*)reader + 146) = 0L;
}

/// <summary>
/// Points into the reader itself, so the result is valid only as long as the reader is.
/// </summary>
internal static dtsInputStream* GetInputStream(dtsInputStreamReader* reader) {
    return (dtsInputStream*)((byte*)reader + 4);
}

/// <summary>
/// A positive 64-bit size at stream offset 86 is preferred. A value of 0 or below falls back to the
/// 32-bit size at stream offset 8.
/// </summary>
internal static long GetStreamSize(dtsInputStreamReader* reader) {
    long size64 = *(long*)((byte*)reader + 4 + 86);
    long size;
    if (size64 > 0L) {
        size = size64;
    } else {
        size = *(int*)((byte*)reader + 4 + 8);
    }
    return size;
}

/// <summary>
/// Makes the same choice as GetStreamSize, then casts to int, which keeps only the low 32 bits of
/// any size above int.MaxValue.
/// </summary>
internal static int GetStreamSize32(dtsInputStreamReader* reader) {
    long size64 = *(long*)((byte*)reader + 4 + 86);
    long size;
    if (size64 > 0L) {
        size = size64;
    } else {
        size = *(int*)((byte*)reader + 4 + 8);
    }
    return (int)size;
}

internal static sbyte* GetStreamFilename(dtsInputStreamReader* reader) {
    return (sbyte*)*(int*)((byte*)reader + 4);
}

/// <summary>
/// GetModifiedDate and GetCreatedDate return addresses of the 7-byte dates inside the reader at
/// offsets 16 and 23; FillFileInfo copies exactly those bytes.
/// </summary>
internal static dtsFileDate* GetModifiedDate(dtsInputStreamReader* reader) {
    return (dtsFileDate*)((byte*)reader + 16);
}

internal static dtsFileDate* GetCreatedDate(dtsInputStreamReader* reader) {
    return (dtsFileDate*)((byte*)reader + 23);
}

internal static long GetReadPosition(dtsInputStreamReader* reader) {
    return *(long*)((byte*)reader + 146);
}

/// <summary>
/// Writes the file name to offset 0 and the display name to offset 512 of the file info, each up to
/// 511 characters. When the display name pointer at reader offset 46 is null, the file name fills
/// both. The two dates are copied byte by byte to offsets 1028 and 1035, and the byte at offset
/// 1042 is cleared.
/// </summary>
internal static void FillFileInfo(dtsInputStreamReader* reader, dtsFileInfo* fi) {
    SafeCopyString((sbyte*)fi, (sbyte*)*(int*)((byte*)reader + 4), 512);
    uint displayName = (uint)*(int*)((byte*)reader + 46);
    if (displayName != 0u) {
        SafeCopyString((sbyte*)fi + 512, (sbyte*)displayName, 512);
    } else {
        SafeCopyString((sbyte*)fi + 512, (sbyte*)*(int*)((byte*)reader + 4), 512);
    }
    *(ushort*)((byte*)fi + 1028) = *(ushort*)((byte*)reader + 16);
    *((sbyte*)fi + 1028 + 2) = *((sbyte*)reader + 16 + 2);
    *((sbyte*)fi + 1028 + 3) = *((sbyte*)reader + 16 + 3);
    *((sbyte*)fi + 1028 + 4) = *((sbyte*)reader + 16 + 4);
    *((sbyte*)fi + 1028 + 5) = *((sbyte*)reader + 16 + 5);
    *((sbyte*)fi + 1028 + 6) = *((sbyte*)reader + 16 + 6);
    *(ushort*)((byte*)fi + 1035) = *(ushort*)((byte*)reader + 23);
    *((sbyte*)fi + 1035 + 2) = *((sbyte*)reader + 23 + 2);
    *((sbyte*)fi + 1035 + 3) = *((sbyte*)reader + 23 + 3);
    *((sbyte*)fi + 1035 + 4) = *((sbyte*)reader + 23 + 4);
    *((sbyte*)fi + 1035 + 5) = *((sbyte*)reader + 23 + 5);
    *((sbyte*)fi + 1035 + 6) = *((sbyte*)reader + 23 + 6);
    // Uses the same size choice as GetStreamSize. The 32-bit copy at offset 1024 is 0 when the
    // size is too large.
    long size64 = *(long*)((byte*)reader + 4 + 86);
    long size;
    if (size64 > 0L) {
        size = size64;
    } else {
        size = *(int*)((byte*)reader + 4 + 8);
    }
    *(long*)((byte*)fi + 1606) = size;
    if (size > int.MaxValue) {
        *(int*)((byte*)fi + 1024) = 0;
    } else {
        *(int*)((byte*)fi + 1024) = (int)size;
    }
    *((sbyte*)fi + 1042) = 0;
}

/// <summary>
/// CopyDataSource and the CopySized overloads share one rule. A size field of 0 stands for the
/// default size, the copy moves the smaller of the two sizes, and the destination's own size field
/// is written back afterwards. Example with dest 0 (read as 48) and source 60: 48 bytes are moved
/// and dest's size field stays 0.
/// </summary>
internal static void CopyDataSource(dtsDataSource* dest, dtsDataSource* source) {
    int destSize;
    int destVersion = *(int*)dest;
    if (destVersion != 0) {
        destSize = destVersion;
    } else {
        destSize = 48;
    }
    int sourceSize;
    int sourceVersion = *(int*)source;
    if (sourceVersion != 0) {
        sourceSize = sourceVersion;
    } else {
        sourceSize = 48;
    }
    int bytesCount;
    if (destSize < sourceSize) {
        bytesCount = destSize;
    } else {
        bytesCount = sourceSize;
    }
    memmove(dest, source, (uint)bytesCount);
    *(int*)dest = destVersion;
}

internal static void CopyEngineFunctions(dtsEngineFunctions* dest, dtsEngineFunctions* source) {
    memmove(dest, source, 476u);
}

/// <summary>
/// Follows the same rule with 74 as the default size.
/// </summary>
internal static void CopyDataSourceFileInfo(dtsDataSourceFileInfo* dest, dtsDataSourceFileInfo* source) {
    int destSize;
    int destVersion = *(int*)dest;
    if (destVersion != 0) {
        destSize = destVersion;
    } else {
        destSize = 74;
    }
    int sourceSize;
    int sourceVersion = *(int*)source;
    if (sourceVersion != 0) {
        sourceSize = sourceVersion;
    } else {
        sourceSize = 74;
    }
    int bytesCount;
    if (destSize < sourceSize) {
        bytesCount = destSize;
    } else {
        bytesCount = sourceSize;
    }
    memmove(dest, source, (uint)bytesCount);
    *(int*)dest = destVersion;
}

/// <summary>
/// Here the size field sits at offset 54, and the caller supplies the default, which is 74 for
/// input streams.
/// </summary>
internal static void CopySized(dtsInputStream* dest, dtsInputStream* source, int defaultSize) {
    int destSize;
    int destVersion = *(int*)((byte*)dest + 54);
    if (destVersion != 0) {
        destSize = destVersion;
    } else {
        destSize = defaultSize;
    }
    int sourceSize;
    int sourceVersion = *(int*)((byte*)source + 54);
    if (sourceVersion != 0) {
        sourceSize = sourceVersion;
    } else {
        sourceSize = defaultSize;
    }
    int bytesCount;
    if (destSize < sourceSize) {
        bytesCount = destSize;
    } else {
        bytesCount = sourceSize;
    }
    // Restoring destVersion after memmove matters. Without it, dest would carry the source's size
    // field, which can be larger than its own.
    memmove(dest, source, (uint)bytesCount);
    *(int*)((byte*)dest + 54) = destVersion;
}

/// <summary>
/// The size field is at offset 1602 for file info, and CopyFileInfo passes 1622 as the default.
/// </summary>
internal static void CopySized(dtsFileInfo* dest, dtsFileInfo* source, int defaultSize) {
    int destSize;
    int destVersion = *(int*)((byte*)dest + 1602);
    if (destVersion != 0) {
        destSize = destVersion;
    } else {
        destSize = defaultSize;
    }
    int sourceSize;
    int sourceVersion = *(int*)((byte*)source + 1602);
    if (sourceVersion != 0) {
        sourceSize = sourceVersion;
    } else {
        sourceSize = defaultSize;
    }
    int bytesCount;
    if (destSize < sourceSize) {
        bytesCount = destSize;
    } else {
        bytesCount = sourceSize;
    }
    memmove(dest, source, (uint)bytesCount);
    *(int*)((byte*)dest + 1602) = destVersion;
}

/// <summary>
/// The size field is also at offset 1602 here, and CopyContainerItemInfo passes 2162 as the
/// default.
/// </summary>
internal static void CopySized(dtsContainerItemInfo* dest, dtsContainerItemInfo* source, int defaultSize) {
    int destSize;
    int destVersion = *(int*)((byte*)dest + 1602);
    if (destVersion != 0) {
        destSize = destVersion;
    } else {
        destSize = defaultSize;
    }
    int sourceSize;
    int sourceVersion = *(int*)((byte*)source + 1602);
    if (sourceVersion != 0) {
        sourceSize = sourceVersion;
    } else {
        sourceSize = defaultSize;
    }
    int bytesCount;
    if (destSize < sourceSize) {
        bytesCount = destSize;
    } else {
        bytesCount = sourceSize;
    }
    memmove(dest, source, (uint)bytesCount);
    *(int*)((byte*)dest + 1602) = destVersion;
}

/// <summary>
/// Works like CopyDataSource, except that the caller supplies the default size.
/// </summary>
internal static void CopySized(dtsDataSource* dest, dtsDataSource* source, int defaultSize) {
    int destSize;
    int destVersion = *(int*)dest;
    if (destVersion != 0) {
        destSize = destVersion;
    } else {
        destSize = defaultSize;
    }
    int sourceSize;
    int sourceVersion = *(int*)source;
    if (sourceVersion != 0) {
        sourceSize = sourceVersion;
    } else {
        sourceSize = defaultSize;
    }
    int bytesCount;
    if (destSize < sourceSize) {
        bytesCount = destSize;
    } else {
        bytesCount = sourceSize;
    }
    memmove(dest, source, (uint)bytesCount);
    *(int*)dest = destVersion;
}

}
