/*
 * Helper routines that work on raw structures by byte offset. They allocate and free
 * retrieved-file tables, copy size-prefixed option and result records, and choose the name and
 * text shown for a search result item. They also set bit flags and counts on search, report,
 * output and path-conversion jobs. Jobs, outputs and threads carry a fixed tag value, and the
 * FromPointer checks test it before a callback's opaque data pointer is treated as one of them.
 * Search results cache counts, the request text and lazily parsed document info, and UpdateCounts
 * resets that cache whenever the result handle changes.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using evveVan.Engine;

internal partial class Module1
{
    /// <summary>
    /// Rebuilds the table for aMaxSize entries. The record array pointer at offset 0 and the index
    /// array pointer at 4 are freed first, then reallocated when the count is nonzero, and the
    /// count is stored at 8. With aMaxSize 0 both pointers end as 0.
    /// </summary>
    internal static unsafe void Alloc(dtsRetrievedFileTable* table, int aMaxSize)
    {
        uint ptrValue;

        ptrValue = (uint)*((int*)((byte*)(table) + 0));
        if (ptrValue != 0u)
        {
            MemFree((void*)ptrValue);
            *((int*)((byte*)(table) + 0)) = 0;
        }

        ptrValue = (uint)*((int*)((byte*)(table) + 4));
        if (ptrValue != 0u)
        {
            MemFree((void*)ptrValue);
            *((int*)((byte*)(table) + 4)) = 0;
        }

        if (aMaxSize != 0)
        {
            int recordBytes;
            // Each record is 795 bytes. Up to this limit the product, read as an unsigned 32-bit
            // byte count, does not wrap; for example, 10 entries give 7950 bytes. Larger counts
            // become -1, which the cast turns into a request for uint.MaxValue bytes.
            if ((uint)aMaxSize <= 5402474u)
            {
                recordBytes = aMaxSize * 795;
            }
            else
            {
                recordBytes = -1;
            }

            dtsRetrievedFile* records = (dtsRetrievedFile*)MemAlloc((uint)recordBytes);
            // Records are initialized only when the allocation succeeded; a null result is still
            // stored at offset 0.
            if (records != null)
            {
                for (int i = 0; i < aMaxSize; i++)
                {
                    Init(records + i);
                }
            }
            *((int*)((byte*)(table) + 0)) = (int)records;

            uint indexBytes;
            // The index holds 4 bytes per entry, so the shift stays within 32 bits up to this
            // limit; beyond it uint.MaxValue bytes are requested.
            if ((uint)aMaxSize <= 1073741823u)
            {
                indexBytes = (uint)(aMaxSize << 2);
            }
            else
            {
                indexBytes = uint.MaxValue;
            }
            *((int*)((byte*)(table) + 4)) = (int)MemAlloc(indexBytes);
        }

        *((int*)((byte*)(table) + 8)) = aMaxSize;
    }

    /// <summary>
    /// Zeroes only the first seven bytes of a record (one short and five single bytes); the rest of
    /// the 795 bytes is left as allocated.
    /// </summary>
    internal static unsafe dtsRetrievedFile* Init(dtsRetrievedFile* v)
    {
        *((short*)((byte*)(v) + 0)) = 0;
        *((sbyte*)((byte*)(v) + 2)) = 0;
        *((sbyte*)((byte*)(v) + 3)) = 0;
        *((sbyte*)((byte*)(v) + 4)) = 0;
        *((sbyte*)((byte*)(v) + 5)) = 0;
        *((sbyte*)((byte*)(v) + 6)) = 0;
        return v;
    }

    /// <summary>
    /// Frees both arrays the way Alloc does and sets the count to 0. The pointers are zeroed, so a
    /// later Alloc or Clear skips them.
    /// </summary>
    internal static unsafe void Clear(dtsRetrievedFileTable* s)
    {
        uint ptrValue;

        ptrValue = (uint)*((int*)((byte*)(s) + 0));
        if (ptrValue != 0u)
        {
            MemFree((void*)ptrValue);
            *((int*)((byte*)(s) + 0)) = 0;
        }

        ptrValue = (uint)*((int*)((byte*)(s) + 4));
        if (ptrValue != 0u)
        {
            MemFree((void*)ptrValue);
            *((int*)((byte*)(s) + 4)) = 0;
        }

        *((int*)((byte*)(s) + 8)) = 0;
    }

    /// <summary>
    /// Touches only the field at offset 12, leaving the pointers and the count as they are.
    /// </summary>
    internal static unsafe void Init(dtsRetrievedFileTable* s)
    {
        *((int*)((byte*)(s) + 12)) = 0;
    }

    /// <summary>
    /// Frees the buffer at offset 40 and zeroes it together with the field at 44.
    /// </summary>
    internal static unsafe void Clear(dtsMapHitsJob* job)
    {
        MemFree((void*)*((int*)((byte*)(job) + 40)));
        *((int*)((byte*)(job) + 40)) = 0;
        *((int*)((byte*)(job) + 44)) = 0;
    }

    /// <summary>
    /// Zeroes the count read by GetCount (36), the failure field read by Failed (44), and the field
    /// at 40.
    /// </summary>
    internal static unsafe void Init(dtsErrorInfo* info)
    {
        *((int*)((byte*)(info) + 36)) = 0;
        *((int*)((byte*)(info) + 40)) = 0;
        *((int*)((byte*)(info) + 44)) = 0;
    }

    /// <summary>
    /// Frees the five pointers stored at offsets 8 through 24.
    /// </summary>
    internal static unsafe void Clear(dtsErrorInfo* info)
    {
        MemFree((void*)*((int*)((byte*)(info) + 8)));
        MemFree((void*)*((int*)((byte*)(info) + 12)));
        MemFree((void*)*((int*)((byte*)(info) + 16)));
        MemFree((void*)*((int*)((byte*)(info) + 20)));
        MemFree((void*)*((int*)((byte*)(info) + 24)));
    }

    /// <summary>
    /// Reduces the field at offset 44 to 0 or 1.
    /// </summary>
    internal static unsafe int Failed(dtsErrorInfo* info)
    {
        if (*((int*)((byte*)(info) + 44)) == 0)
        {
            return 0;
        }
        return 1;
    }

    internal static unsafe int GetCount(dtsErrorInfo* info)
    {
        return *((int*)((byte*)(info) + 36));
    }

    internal static unsafe void Copy(dtsSearchResultsItem* s, dtsSearchResultsItem* other)
    {
        CopySized((int*)s, (int*)other, 190);
    }

    /// <summary>
    /// Returns 1 for null, empty or all-whitespace text and 0 otherwise. A first character above 32
    /// or negative returns 0 at once, since isspace characters lie in 1..32. For example, "a" gives
    /// 0, " \t" gives 1, and " a" gives 0 inside the loop.
    /// </summary>
    internal static unsafe int IsBlank(sbyte* p)
    {
        if (p != null)
        {
            sbyte ch = *p;
            if (ch != 0)
            {
                if (ch <= 32 && ch >= 0)
                {
                    do
                    {
                        if (ch < 0 || isspace(ch) == 0)
                        {
                            return 0;
                        }
                        p++;
                        ch = *p;
                    } while (ch != 0);

                    return 1;
                }

                return 0;
            }
        }

        return 1;
    }

    /// <summary>
    /// Returns the part of a path after its last backslash or slash, the whole string when neither
    /// occurs, and null for null or empty input.
    /// </summary>
    internal static unsafe sbyte* FileNameBase(sbyte* fn)
    {
        if (fn != null && fn[0] != 0)
        {
            sbyte* s = fn;
            do
            {
                s++;
            } while (*(s) != 0);

            // c is the index of the last character; a one-character string is returned as it is,
            // without a scan.
            uint c = (uint)(int)(s - fn - 1);
            if (c == 0u)
            {
                return fn;
            }

            int w = (int)c;
            if (w >= 0)
            {
                // Scans from the end, so "dir\sub/a.txt" yields "a.txt"; a trailing separator
                // yields the empty string after it.
                do
                {
                    switch (fn[w])
                    {
                        case 92:
                        case 47:
                            return fn + w + 1;
                    }
                    w = w - 1;
                } while (w >= 0);
            }

            return fn;
        }

        return null;
    }

    /// <summary>
    /// Picks the label shown for a result item. It starts from the base of the file name at offset
    /// 8 and may swap in the title at offset 12.
    /// </summary>
    internal static unsafe sbyte* DisplayName(dtsSearchResultsItem* a, int fPdfUseTitleAsName, int fHtmlUseTitleAsName)
    {
        sbyte* fileName = (sbyte*)*((int*)((byte*)(a) + 8));
        sbyte* title = (sbyte*)*((int*)((byte*)(a) + 12));
        sbyte* name;
        bool canReplace;
        int typeId;

        name = FileNameBase(fileName);
        // FileNameBase gives null only for a null or empty file name, which is then returned as it
        // is.
        if (name == null)
        {
            return fileName;
        }

        // A name that contains both '>' and '|' is cut to the text after its last '|'.
        if (FindChar(name, 62) != null && FindChar(name, 124) != null)
        {
            name = strrchr(name, 124) + 1;
        }

        // A title can replace the name only when it is not blank and differs, ignoring case, from
        // the full file name rather than the cut base name.
        canReplace = IsBlank(title) == 0 && _stricmp(title, fileName) != 0;
        // The type id is read from offset 67.
        typeId = *((int*)((byte*)(a) + 67));
        // For PDF and HTML items the title is used only when the matching flag allows it. For
        // every other type, a usable title always wins.
        if (typeId == (int)TypeId.Pdf)
        {
            if (fPdfUseTitleAsName != 0 && canReplace)
            {
                name = title;
            }
        }
        else if (typeId == (int)TypeId.Html)
        {
            if (fHtmlUseTitleAsName != 0 && canReplace)
            {
                name = title;
            }
        }
        else if (canReplace)
        {
            name = title;
        }

        return name;
    }

    /// <summary>
    /// Complements DisplayName for PDF and HTML items. When the matching flag keeps the title out
    /// of the name, a non-blank title replaces the text at offset 16. Other types get the text at
    /// offset 16.
    /// </summary>
    internal static unsafe sbyte* DisplayText(dtsSearchResultsItem* a, int fPdfUseTitleAsName, int fHtmlUseTitleAsName)
    {
        sbyte* title = (sbyte*)*((int*)((byte*)(a) + 12));
        sbyte* result = (sbyte*)*((int*)((byte*)(a) + 16));

        if ((*((int*)((byte*)(a) + 67)) == (int)TypeId.Pdf) && (fPdfUseTitleAsName == 0) && (IsBlank(title) == 0))
        {
            result = title;
        }

        if ((*((int*)((byte*)(a) + 67)) == (int)TypeId.Html) && (fHtmlUseTitleAsName == 0) && (IsBlank(title) == 0))
        {
            result = title;
        }

        return result;
    }

    internal static unsafe sbyte* FileTypeDetail(dtsSearchResultsItem* item)
    {
        int type = *((int*)((byte*)(item) + 67));
        // An archive item whose file name holds '|' is reported as an item inside an archive
        // rather than as the archive itself.
        if (type == (int)TypeId.Archive && FindChar((sbyte*)*((int*)((byte*)(item) + 8)), 124) != null)
        {
            type = (int)TypeId.ArchiveItem;
        }

        return FileTypeDetail(type);
    }

    /// <summary>
    /// Entries count as equal when their first int matches; the other bytes are ignored.
    /// </summary>
    internal static unsafe int EqualTo(dtsFileMapEntry* a, dtsFileMapEntry* other)
    {
        return *((int*)((byte*)(a) + 0)) == *((int*)((byte*)(other) + 0)) ? 1 : 0;
    }

    [SpecialName]
    internal static unsafe dtsFileMapEntry* op_Assign(dtsFileMapEntry* s, dtsFileMapEntry* other)
    {
        // Copies the entry as 32 raw bytes. Init does the same, so both leave the destination
        // identical to the source.
        memmove((void*)s, (void*)other, 32u);
        return s;
    }

    internal static unsafe dtsFileMapEntry* Init(dtsFileMapEntry* s, dtsFileMapEntry* other)
    {
        memmove((void*)s, (void*)other, 32u);
        return s;
    }

    /// <summary>
    /// The fixed-size Copy overloads pass the record's default size; CopySized uses it only where a
    /// record's first int is 0.
    /// </summary>
    internal static unsafe void Copy(dtsExtractionOptions* s, dtsExtractionOptions* other)
    {
        CopySized((int*)s, (int*)other, 52);
    }

    internal static unsafe void Copy(dtsOutputInfo* s, dtsOutputInfo* other)
    {
        CopySized((int*)s, (int*)other, 132);
    }

    internal static unsafe void Copy(dtsSearchReportJob* s, dtsSearchReportJob* other)
    {
        CopySized((int*)s, (int*)other, 152);
    }

    internal static unsafe void Copy(dtsCrashHandlerInfo* s, dtsCrashHandlerInfo* other)
    {
        CopySized((int*)s, (int*)other, 368);
    }

    internal static unsafe void Copy(dtsIndexInfo* s, dtsIndexInfo* other)
    {
        CopySized((int*)s, (int*)other, 452);
    }

    internal static unsafe void Copy(dtsSearchProgressInfo* s, dtsSearchProgressInfo* other)
    {
        CopySized((int*)s, (int*)other, 56);
    }

    /// <summary>
    /// These overloads take the default size from the caller instead.
    /// </summary>
    internal static unsafe void Copy(dtsIndexJob* dest, dtsIndexJob* source, int defaultSize)
    {
        CopySized((int*)dest, (int*)source, defaultSize);
    }

    internal static unsafe void Copy(dtsSearchJob* dest, dtsSearchJob* source, int defaultSize)
    {
        CopySized((int*)dest, (int*)source, defaultSize);
    }

    internal static unsafe void Copy(dtsOptions* dest, dtsOptions* source, int defaultSize)
    {
        CopySized((int*)dest, (int*)source, defaultSize);
    }

    internal static unsafe void Copy(dtsSearchResultsItem* dest, dtsSearchResultsItem* source, int defaultSize)
    {
        CopySized((int*)dest, (int*)source, defaultSize);
    }

    internal static unsafe void Copy(dtsExtractionOptions* dest, dtsExtractionOptions* source, int defaultSize)
    {
        CopySized((int*)dest, (int*)source, defaultSize);
    }

    internal static unsafe void Copy(dtsOutputInfo* dest, dtsOutputInfo* source, int defaultSize)
    {
        CopySized((int*)dest, (int*)source, defaultSize);
    }

    internal static unsafe void Copy(dtsSearchReportJob* dest, dtsSearchReportJob* source, int defaultSize)
    {
        CopySized((int*)dest, (int*)source, defaultSize);
    }

    internal static unsafe void Copy(dtsCrashHandlerInfo* dest, dtsCrashHandlerInfo* source, int defaultSize)
    {
        CopySized((int*)dest, (int*)source, defaultSize);
    }

    internal static unsafe void Copy(dtsIndexInfo* dest, dtsIndexInfo* source, int defaultSize)
    {
        CopySized((int*)dest, (int*)source, defaultSize);
    }

    internal static unsafe void Copy(dtsSearchProgressInfo* dest, dtsSearchProgressInfo* source, int defaultSize)
    {
        CopySized((int*)dest, (int*)source, defaultSize);
    }

    /// <summary>
    /// Each record starts with its own byte size, where 0 means defaultSize. Only the smaller of
    /// the two sizes is copied, and the destination's original first int is written back because
    /// memmove overwrote it with the source's. Example: dest size 100 and source size 0 with
    /// default 152 copies 100 bytes and leaves 100 at the start of dest.
    /// </summary>
    private static unsafe void CopySized(int* dest, int* source, int defaultSize)
    {
        int size, otherSize, minSize;
        int f = *dest;

        if (f != 0)
        {
            size = f;
        }
        else
        {
            size = defaultSize;
        }

        if (*source != 0)
        {
            otherSize = *source;
        }
        else
        {
            otherSize = defaultSize;
        }

        if (size < otherSize)
        {
            minSize = size;
        }
        else
        {
            minSize = otherSize;
        }

        memmove((void*)dest, (void*)source, (uint)minSize);
        *dest = f;
    }

    /// <summary>
    /// Zeroes the four ints of a hit location.
    /// </summary>
    internal static unsafe dtsHitLocation* Init(dtsHitLocation* hit)
    {
        *((int*)((byte*)(hit) + 0)) = 0;
        *((int*)((byte*)(hit) + 4)) = 0;
        *((int*)((byte*)(hit) + 8)) = 0;
        *((int*)((byte*)(hit) + 12)) = 0;
        return hit;
    }

    /// <summary>
    /// Option flags live in the int at offset 264.
    /// </summary>
    internal static unsafe int GetFlags(DOptions* options)
    {
        return *((int*)((byte*)(options) + 264));
    }

    internal static unsafe void SetFlags(DOptions* options, int v)
    {
        *((int*)((byte*)(options) + 264)) = v;
    }

    /// <summary>
    /// Accepts pData as a job only when the int at offset 4 matches the tag value that
    /// OutputFromPointer also checks; otherwise it returns null.
    /// </summary>
    internal static unsafe DJobBase* JobFromPointer(void* pData)
    {
        if (pData != null && *((int*)((byte*)(pData) + 4)) == 1126240820)
        {
            return (DJobBase*)pData;
        }
        return null;
    }

    /// <summary>
    /// The error record holds its owning job's pointer at offset 4; without a valid job the
    /// callback returns 0.
    /// </summary>
    internal static unsafe int ErrorHandlerCallback(dtsErrorInfo* pErrorInfo)
    {
        if (pErrorInfo == null)
        {
            return 0;
        }

        DJobBase* job = JobFromPointer((void*)*((int*)((byte*)(pErrorInfo) + 4)));
        int result = 0;
        if (job != null)
        {
            result = HandleError(job, pErrorInfo);
        }
        return result;
    }

    internal static unsafe void SetParent(DJobBase* job, DJobBase* parent)
    {
        *((int*)((byte*)(job) + 120)) = (int)parent;
    }

    /// <summary>
    /// Here pData itself is the job; unrecognized data gives 0.
    /// </summary>
    internal static unsafe int MessageHandlerCallback(void* pData, dtsMessage* msg)
    {
        DJobBase* job = JobFromPointer(pData);
        int result = 0;
        if (job != null)
        {
            result = HandleMessage(job, msg);
        }
        return result;
    }

    /// <summary>
    /// Marks the job stopped: the running field at 96 is cleared, the field at 100 is set, and the
    /// failure value is stored at 92.
    /// </summary>
    internal static unsafe void SetFinished(DJobBase* job, int aFailed)
    {
        *((int*)((byte*)(job) + 96)) = 0;
        *((int*)((byte*)(job) + 100)) = 1;
        *((int*)((byte*)(job) + 92)) = aFailed;
    }

    internal static unsafe int IsRunning(DJobBase* job)
    {
        return *((int*)((byte*)(job) + 96));
    }

    internal static int DefaultCallbackResult()
    {
        return 1;
    }

    /// <summary>
    /// The job embeds its dtsErrorInfo at offset 8.
    /// </summary>
    internal static unsafe void GetErrorText(DJobBase* job, DString* dest)
    {
        GetErrorText(dest, (dtsErrorInfo*)((byte*)(job) + 8), 65536);
    }

    /// <summary>
    /// Refreshes the cached values for the result handle at offset 4, for example after Assign
    /// replaces it.
    /// </summary>
    internal static unsafe void UpdateCounts(DSearchResults* results)
    {
        *((int*)((byte*)(results) + 484)) = 0;
        // With a zero handle only the resets run. The field at 484 is cleared above, and after the
        // block 488 becomes -1. The flags at 516 and 517 are cleared, so EnsureDocInfoParsed
        // parses again, and 492 takes the clock() value.
        uint handle = (uint)*((int*)((byte*)(results) + 4));
        if (handle != 0u)
        {
            // The request text is written through the pointer at 508, with the value at 504 passed
            // alongside. It is then copied into the string property at 452.
            dtsSR_GetSearchRequest(handle, *((int*)((byte*)(results) + 508)), *((int*)((byte*)(results) + 504)));
            AssignString((DStringProperty*)((byte*)(results) + 452), (sbyte*)*((int*)((byte*)(results) + 508)));
            *((int*)((byte*)(results) + 24)) = 0;
            // The field at 24 is 0 while the counts (12, 16, 20) and flags (36, 40) are read. It
            // is set to 1 only after both calls, so it shows whether they are loaded.
            dtsSR_GetCounts(*((int*)((byte*)(results) + 4)), (int*)((byte*)(results) + 12), (int*)((byte*)(results) + 16), (int*)((byte*)(results) + 20));
            dtsSR_GetSearchFlags(*((int*)((byte*)(results) + 4)), (int*)((byte*)(results) + 36), (int*)((byte*)(results) + 40));
            *((int*)((byte*)(results) + 24)) = 1;
        }

        *((int*)((byte*)(results) + 488)) = -1;
        *((sbyte*)((byte*)(results) + 516)) = 0;
        *((sbyte*)((byte*)(results) + 517)) = 0;
        *((int*)((byte*)(results) + 492)) = clock();
    }

    /// <summary>
    /// Frees this object's result handle, stores a copy of the other's, and reloads the cached
    /// counts and request for the new handle.
    /// </summary>
    internal static unsafe DSearchResults* Assign(DSearchResults* results, DSearchResults* other)
    {
        dtsSR_Free(*((int*)((byte*)(results) + 4)));
        *((int*)((byte*)(results) + 4)) = dtsSR_Copy(*((int*)((byte*)(other) + 4)));
        UpdateCounts(results);
        return results;
    }

    /// <summary>
    /// Parses the document info text, whose pointer is at offset 207, into the set at 520 once. The
    /// flag at 517 stays set until UpdateCounts clears it.
    /// </summary>
    internal static unsafe void EnsureDocInfoParsed(DSearchResults* results)
    {
        if (*((byte*)(results) + 517) == 0)
        {
            SetFromString((DStringSet*)((byte*)(results) + 520), (sbyte*)*((int*)((byte*)(results) + 207)), -1);
            *((sbyte*)((byte*)(results) + 517)) = 1;
        }
    }

    /// <summary>
    /// Looks up a field value and copies it to dest. It returns 0 when the field is found and -1
    /// otherwise, leaving dest untouched.
    /// </summary>
    internal static unsafe int GetDocInfoItem(DSearchResults* results, sbyte* fieldName, DString* dest)
    {
        int index;

        // Names starting with '_' are searched in the hidden field set at 564; all others are
        // searched in the document info set at 520.
        if (*fieldName == 95)
        {
            ParseHiddenFields(results);
            index = FindStringSetItem((DStringSetProperty*)((byte*)(results) + 564), fieldName);
            if (index > -1)
            {
                // The value is taken from the entry just after the matched name.
                Assign(dest, GetString((DStringSet*)((byte*)(results) + 564), index + 1));
                return 0;
            }
            return -1;
        }

        EnsureDocInfoParsed(results);
        DStringSet* docInfo = (DStringSet*)((byte*)(results) + 520);
        index = FindFieldIndex((DFieldSet*)docInfo, fieldName);
        if (index > -1)
        {
            Assign(dest, GetString(docInfo, index + 1));
            return 0;
        }
        return -1;
    }

    internal static unsafe sbyte* GetDisplayName(dtsSearchResultsItem* item, int fPdfTitleAsName, int fHtmlTitleAsName)
    {
        return DisplayName(item, fPdfTitleAsName, fHtmlTitleAsName);
    }

    internal static unsafe void Clear(DFieldSet* fields)
    {
        Clear((DStringSet*)fields);
    }

    /// <summary>
    /// The full flag word is the int at 3682, and the short at 3674 mirrors its low 16 bits; every
    /// setter here rewrites both. Example: flags 1 with flag 2 set gives 3 in both fields.
    /// </summary>
    internal static unsafe void SetSearchFlag(DSearchJob* job, int flag, int value)
    {
        int* flags = (int*)((byte*)(job) + 3682);
        if (value != 0)
        {
            *flags = *flags | flag;
        }
        else
        {
            *flags = *flags & ~flag;
        }
        *((short*)((byte*)(job) + 3674)) = (short)*flags;
    }

    internal static unsafe void SetSearchFlags(DSearchJob* job, int flags)
    {
        *((int*)((byte*)(job) + 3682)) = flags;
        *((short*)((byte*)(job) + 3674)) = (short)flags;
    }

    internal static unsafe void ClearSearchFlags(DSearchJob* job)
    {
        *((int*)((byte*)(job) + 3682)) = 0;
        *((short*)((byte*)(job) + 3674)) = 0;
    }

    /// <summary>
    /// Bit 1 records whether fuzziness is above 0, and the level itself goes to the short at 3676.
    /// A negative level clears the bit and is still stored.
    /// </summary>
    internal static unsafe void SetFuzziness(DSearchJob* job, int fuzziness)
    {
        int* flags = (int*)((byte*)(job) + 3682);
        if (fuzziness > 0)
        {
            *flags = *flags | 1;
        }
        else
        {
            *flags = *flags & ~1;
        }
        *((short*)((byte*)(job) + 3674)) = (short)*flags;
        *((short*)((byte*)(job) + 3676)) = (short)fuzziness;
    }

    internal static unsafe void SetStemming(DSearchJob* job, int v)
    {
        // Stemming owns bit 2, phonic bit 4 and natural language bit 8 of the flag word.
        SetSearchFlag(job, 2, v);
    }

    internal static unsafe void SetPhonic(DSearchJob* job, int v)
    {
        SetSearchFlag(job, 4, v);
    }

    /// <summary>
    /// Negative counts become 0.
    /// </summary>
    internal static unsafe void SetMaxFilesToRetrieve(DSearchJob* job, int aMaxFiles)
    {
        if (aMaxFiles < 0)
        {
            aMaxFiles = 0;
        }

        // The 16-bit field cannot hold more than 32767, so it gets 0 and the full count goes to the
        // int at 3694.
        if (aMaxFiles > 32767)
        {
            *((short*)((byte*)(job) + 3670)) = 0;
        }
        else
        {
            *((short*)((byte*)(job) + 3670)) = (short)aMaxFiles;
        }

        *((int*)((byte*)(job) + 3694)) = aMaxFiles;
    }

    internal static unsafe int GetMaxFilesToRetrieve(DSearchJob* job)
    {
        // The int at 3694 wins when it is nonzero. For example, after setting 50000 the short
        // holds 0 and 50000 is returned.
        int maxFiles = *((int*)((byte*)(job) + 3694));
        if (maxFiles != 0)
        {
            return maxFiles;
        }
        return *((short*)((byte*)(job) + 3670));
    }

    internal static unsafe void SetSynonyms(DSearchJob* job, int v, int fWordNet, int fUserSynonyms, int fWordNetRelated)
    {
        // Synonym use is bit 16, WordNet bit 64, WordNet related bit 128, and user synonyms bit
        // 32.
        SetSearchFlag(job, 16, v);
        SetSearchFlag(job, 64, fWordNet);
        SetSearchFlag(job, 128, fWordNetRelated);
        SetSearchFlag(job, 32, fUserSynonyms);
    }

    internal static unsafe void SetNaturalLanguage(DSearchJob* job, int v)
    {
        SetSearchFlag(job, 8, v);
    }

    /// <summary>
    /// Stores the merge target at 212 and the clear flag at 220.
    /// </summary>
    internal static unsafe void SetTarget(DIndexMergeJob* job, int iTarget, int fShouldClear)
    {
        *((int*)((byte*)(job) + 212)) = iTarget;
        *((int*)((byte*)(job) + 220)) = fShouldClear;
    }

    /// <summary>
    /// Clears the output info embedded at offset 368 before the shared job teardown.
    /// </summary>
    internal static unsafe void Destroy(DOutputBase* output)
    {
        Clear((dtsOutputInfo*)((byte*)(output) + 368));
        Destroy((DJobBase*)output);
    }

    /// <summary>
    /// The output mode at 500 is 2 for a file and 1 for a string, whose length limit goes to 504.
    /// Both setters then call UpdateOutputInfo.
    /// </summary>
    internal static unsafe void SetOutputToFile(DOutputBase* output)
    {
        *((int*)((byte*)(output) + 500)) = 2;
        UpdateOutputInfo(output);
    }

    internal static unsafe void SetOutputToString(DOutputBase* output, int aMaxLen)
    {
        *((int*)((byte*)(output) + 504)) = aMaxLen;
        *((int*)((byte*)(output) + 500)) = 1;
        UpdateOutputInfo(output);
    }

    internal static unsafe void SetOutputFormat(DOutputBase* output, int fmtId)
    {
        *((int*)((byte*)(output) + 392)) = fmtId;
    }

    /// <summary>
    /// Applies the same tag check at offset 4 as JobFromPointer and returns the data as an output
    /// object.
    /// </summary>
    internal static unsafe DOutputBase* OutputFromPointer(void* pData)
    {
        if (pData == null || *((int*)((byte*)(pData) + 4)) != 1126240820)
        {
            return null;
        }
        return (DOutputBase*)pData;
    }

    /// <summary>
    /// Refreshes the output info, then points the field at 708 to the info embedded at 368.
    /// </summary>
    internal static unsafe void PrepareReport(DSearchReportJob* report)
    {
        UpdateOutputInfo((DOutputBase*)report);
        *((int*)((byte*)(report) + 708)) = (int)((byte*)(report) + 368);
    }

    /// <summary>
    /// The int at 712 holds the context mode: bit 2 for words, 1 for paragraphs, 8 for whole file.
    /// Choosing words clears 1 and 8 and sets 2; fExact adds 16, and the count goes to 716.
    /// Example: flags 9 become 2, or 18 with fExact.
    /// </summary>
    internal static unsafe void SetWordsOfContext(DSearchReportJob* report, int n, int fExact)
    {
        int flags = *((int*)((byte*)(report) + 712)) & ~9 | 2;
        *((int*)((byte*)(report) + 712)) = flags;
        if (fExact != 0)
        {
            *((int*)((byte*)(report) + 712)) = flags | 16;
        }
        *((int*)((byte*)(report) + 716)) = n;
    }

    /// <summary>
    /// Clears bits 1 and 2 and sets bit 8, leaving the other bits and the count alone.
    /// </summary>
    internal static unsafe void SetWholeFile(DSearchReportJob* report)
    {
        *((int*)((byte*)(report) + 712)) = *((int*)((byte*)(report) + 712)) & ~3 | 8;
    }

    /// <summary>
    /// Clears bits 2 and 8, sets bit 1, and stores the paragraph count at 716.
    /// </summary>
    internal static unsafe void SetParagraphsOfContext(DSearchReportJob* report, int n)
    {
        *((int*)((byte*)(report) + 712)) = *((int*)((byte*)(report) + 712)) & ~10 | 1;
        *((int*)((byte*)(report) + 716)) = n;
    }

    /// <summary>
    /// Adds bit 4 without touching the context mode bits.
    /// </summary>
    internal static unsafe void SetIncludeAll(DSearchReportJob* report)
    {
        *((int*)((byte*)(report) + 712)) = *((int*)((byte*)(report) + 712)) | 4;
    }

    /// <summary>
    /// The mode word at 104 gets 48 here. MakeLocal uses 2 and MakeVirtual 1, each adding 64 when
    /// reading from the registry (66 and 65), while MakeUnc uses 8. Every setter then calls
    /// UpdateRequest.
    /// </summary>
    internal static unsafe void RefreshMappings(DConvertPathRequest* request)
    {
        *((int*)((byte*)(request) + 104)) = 48;
        UpdateRequest(request);
    }

    /// <summary>
    /// The site id goes to offset 120 before UpdateRequest runs.
    /// </summary>
    internal static unsafe void MakeLocal(DConvertPathRequest* request, int siteId, [MarshalAs(UnmanagedType.U1)] bool readFromRegistry)
    {
        *((int*)((byte*)(request) + 104)) = 2;
        if (readFromRegistry)
        {
            *((int*)((byte*)(request) + 104)) = 66;
        }
        *((int*)((byte*)(request) + 120)) = siteId;
        UpdateRequest(request);
    }

    internal static unsafe void MakeVirtual(DConvertPathRequest* request, int siteId, [MarshalAs(UnmanagedType.U1)] bool readFromRegistry)
    {
        *((int*)((byte*)(request) + 104)) = 1;
        if (readFromRegistry)
        {
            *((int*)((byte*)(request) + 104)) = 65;
        }
        *((int*)((byte*)(request) + 120)) = siteId;
        UpdateRequest(request);
    }

    internal static unsafe void MakeUnc(DConvertPathRequest* request)
    {
        *((int*)((byte*)(request) + 104)) = 8;
        UpdateRequest(request);
    }

    /// <summary>
    /// Stamps the thread record with the tag that ThreadFromPointer checks. It clears the byte
    /// flags at 4 to 6 and the handle at 8, and stores the job at 12.
    /// </summary>
    internal static unsafe DJobThread* Init(DJobThread* thread, DJobBase* aJob)
    {
        *((int*)((byte*)(thread) + 0)) = 1986483269;
        *((sbyte*)((byte*)(thread) + 4)) = 0;
        *((sbyte*)((byte*)(thread) + 5)) = 0;
        *((sbyte*)((byte*)(thread) + 6)) = 0;
        *((int*)((byte*)(thread) + 12)) = (int)aJob;
        *((int*)((byte*)(thread) + 8)) = 0;
        return thread;
    }

    /// <summary>
    /// Closes the handle, then zeroes the tag so ThreadFromPointer no longer accepts the record.
    /// </summary>
    internal static unsafe void Destroy(DJobThread* thread)
    {
        CloseThreadHandle(thread);
        *((int*)((byte*)(thread) + 0)) = 0;
    }

    internal static unsafe DJobThread* ThreadFromPointer(void* pData)
    {
        if (pData != null && *((int*)pData) == 1986483269)
        {
            return (DJobThread*)pData;
        }
        return null;
    }

    /// <summary>
    /// The flags at 5 and 4 are set first because _endthreadex ends the calling thread and nothing
    /// after it runs.
    /// </summary>
    internal static unsafe void EndThread(DJobThread* thread)
    {
        *((sbyte*)((byte*)(thread) + 5)) = 1;
        *((sbyte*)((byte*)(thread) + 4)) = 1;
        _endthreadex(0u);
    }

    /// <summary>
    /// The handle field is zeroed before CloseHandle, so a repeated call finds 0 and does nothing.
    /// </summary>
    internal static unsafe void CloseThreadHandle(DJobThread* thread)
    {
        uint handle = (uint)*((int*)((byte*)(thread) + 8));
        if (handle != 0u)
        {
            *((int*)((byte*)(thread) + 8)) = 0;
            CloseHandle(handle);
        }
    }

    internal static unsafe DCrashHandlerInfo* Assign(DCrashHandlerInfo* info, dtsCrashHandlerInfo* other)
    {
        CopyFrom(info, other);
        return info;
    }

    /// <summary>
    /// Copies the shared part with the size-aware Copy, then fills the name and second string
    /// properties that follow it at 368 and 400.
    /// </summary>
    internal static unsafe void CopyFrom(DCrashHandlerInfo* info, dtsCrashHandlerInfo* other)
    {
        Copy((dtsCrashHandlerInfo*)info, other);
        sbyte* name = (sbyte*)*((int*)((byte*)(other) + 348));
        // A blank name pointer at offset 348 falls back to the inline text at offset 92 of other.
        if (IsBlank(name) != 0)
        {
            AssignString((DStringProperty*)((byte*)(info) + 368), (sbyte*)((byte*)(other) + 92));
        }
        else
        {
            AssignString((DStringProperty*)((byte*)(info) + 368), name);
        }
        AssignString((DStringProperty*)((byte*)(info) + 400), (sbyte*)*((int*)((byte*)(other) + 352)));
    }

    /// <summary>
    /// Returns the int buffer pointer stored at offset 8.
    /// </summary>
    internal static unsafe int* GetData(DIntArray* array)
    {
        return (int*)*((int*)((byte*)(array) + 8));
    }

    /// <summary>
    /// The field at offset 4 ends as 1 only when p is non-null.
    /// </summary>
    internal static unsafe DSearchResultsPtr* Init(DSearchResultsPtr* holder, DSearchResults* p)
    {
        *((sbyte*)((byte*)(holder) + 4)) = 0;
        *((int*)((byte*)(holder) + 0)) = (int)p;
        *((sbyte*)((byte*)(holder) + 4)) = (sbyte)(p != null ? 1 : 0);
        return holder;
    }
}
