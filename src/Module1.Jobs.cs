using evveVan.Engine;

internal unsafe partial class Module1
{

/// <summary>
/// Native message codes, kept at dtsMessage +0. Codes from dtsqFirstQuery on are queries.
/// dtsMessage: +0 code, +4, +8, +12 three ints, +16, +20, +24 three texts, +28 a pointer (the
/// found item or the progress info).
/// </summary>
internal const int dtsnSearchFound = 1;
internal const int dtsnSearchingFile = 2;
internal const int dtsnSearchingIndex = 3;
internal const int dtsnIndexProgress = 4;
internal const int dtsnIndexMergeJobProgress = 5;
internal const int dtsnIndexVerifyProgress = 6;
internal const int dtsqFirstQuery = 1000;

/// <summary>
/// Native indexing steps, kept at dtsIndexProgressInfo +4 (+8 message code, +12 percent done,
/// +16 index path, +24 current file).
/// </summary>
internal const int ixStepMergingIndexes = 7;
internal const int ixStepVerifyingIndex = 8;

/// <summary>
/// The class code a job keeps at +0, where its C++ vtable pointer was; it decides where the
/// engine's messages go.
/// </summary>
internal const int JobClassNetSearchJob = 1;
internal const int JobClassApiIndexJobForNet = 2;

internal static int gfLoggingEnabled;

internal static int HandleMessage(DJobBase* job, dtsMessage* msg) {
    int code = *(int*)msg;
    void* info = (void*)*(int*)((byte*)msg + 28);
    int jobClass = *(int*)job;
    if (jobClass == JobClassNetSearchJob) {
        OnMessage((NetSearchJob*)job, msg);
    } else if (jobClass == JobClassApiIndexJobForNet && code == dtsnIndexProgress) {
        OnIndexProgress((CApiIndexJobForNet*)job, (dtsIndexProgressInfo*)info);
    } else if (jobClass == JobClassApiIndexJobForNet && code == dtsnIndexMergeJobProgress) {
        OnMergeProgress((CApiIndexJobForNet*)job, (dtsMergeStatusInfo*)info);
    } else if (jobClass == JobClassApiIndexJobForNet && code == dtsnIndexVerifyProgress) {
        OnVerifyProgress((CApiIndexJobForNet*)job, (dtsVerifyStatusInfo*)info);
    } else {
        DefaultMessage(job, msg);
    }
    if (code >= dtsqFirstQuery) {
        return DefaultQuery(job, code, (sbyte*)*(int*)((byte*)msg + 16), (sbyte*)*(int*)((byte*)msg + 20), (sbyte*)*(int*)((byte*)msg + 24));
    }
    return DefaultCallbackResult();
}

/// <summary>
/// Reached through OnMessage(NetSearchJob*, dtsMessage*), so the job is a NetSearchJob.
/// </summary>
internal static void OnMessage(DSearchJob* job, dtsMessage* msg) {
    int* ints = (int*)((byte*)msg + 4);
    sbyte* text = (sbyte*)*(int*)((byte*)msg + 16);
    switch (*(int*)msg) {
        case dtsnSearchFound:
            OnFound((NetSearchJob*)job, ints[0], ints[1], text, ints[2], (dtsSearchResultsItem*)*(int*)((byte*)msg + 28));
            break;
        case dtsnSearchingFile:
            OnSearchingFile((NetSearchJob*)job, text, ints[0], ints[1]);
            break;
        case dtsnSearchingIndex:
            OnSearchingIndex((NetSearchJob*)job, text);
            break;
        default:
            DefaultMessage((DJobBase*)job, msg);
            break;
    }
}

private static sbyte* CopyText(sbyte* text) {
    if (text == null) {
        return null;
    }
    int length = StrLen(text);
    sbyte* copy = (sbyte*)MemAlloc((uint)length + 1u);
    memmove(copy, text, (uint)length);
    return copy;
}

/// <summary>
/// dtsErrorInfo: +4 the job, +8 the message and +12 to +24 its further texts, +28 the error code,
/// +36 the count of errors, +44 failed.
/// </summary>
private static void ReleaseErrorTexts(dtsErrorInfo* info) {
    Clear(info);
    ZeroBytes((byte*)info + 8, 20);
}

/// <summary>
/// Records the reported error in the job's own error info, with copies of its texts.
/// </summary>
internal static int HandleError(DJobBase* job, dtsErrorInfo* reported) {
    dtsErrorInfo* info = (dtsErrorInfo*)((byte*)job + 8);
    ReleaseErrorTexts(info);
    for (int offset = 8; offset <= 24; offset += 4) {
        *(int*)((byte*)info + offset) = (int)CopyText((sbyte*)*(int*)((byte*)reported + offset));
    }
    *(int*)((byte*)info + 28) = *(int*)((byte*)reported + 28);
    *(int*)((byte*)info + 36) += 1;
    *(int*)((byte*)info + 44) = 1;
    return DefaultCallbackResult();
}

/// <summary>
/// The error's texts, one a line, cut to maxLen-1 bytes.
/// </summary>
internal static void GetErrorText(DString* dest, dtsErrorInfo* info, int maxLen) {
    Assign(dest, (sbyte*)null);
    sbyte newLine = 10;
    for (int offset = 8; offset <= 24; offset += 4) {
        sbyte* text = (sbyte*)*(int*)((byte*)info + offset);
        if (IsBlank(text) == 0) {
            if (*(int*)((byte*)dest + 4) > 0) {
                AppendBytes(dest, &newLine, 1);
            }
            AppendBytes(dest, text, StrLen(text));
        }
    }
    if (maxLen > 0 && *(int*)((byte*)dest + 4) >= maxLen) {
        *(int*)((byte*)dest + 4) = maxLen - 1;
        ((sbyte*)*(int*)((byte*)dest + 12))[maxLen - 1] = 0;
    }
}

internal static void Destroy(DJobBase* job) {
    ReleaseErrorTexts((dtsErrorInfo*)((byte*)job + 8));
}

/// <summary>
/// DOptions keeps its dtsOptions inline at +260 and holds no other native block.
/// </summary>
internal static void DestroyOptions(DOptions* options) {
}

internal static void CopyFrom(DExtractionOptions* options, dtsExtractionOptions* source) {
    Copy((dtsExtractionOptions*)((byte*)options + 240), source);
}

/// <summary>
/// dtsOutputInfo: +4 output to (1 string, 2 file), +8 max length, +12 the output text the engine
/// leaves, +24 format id.
/// </summary>
internal static void UpdateOutputInfo(DOutputBase* output) {
    *(int*)((byte*)output + 368 + 4) = *(int*)((byte*)output + 500);
    *(int*)((byte*)output + 368 + 8) = *(int*)((byte*)output + 504);
}

internal static void Clear(dtsOutputInfo* info) {
    MemFree((void*)*(int*)((byte*)info + 12));
    *(int*)((byte*)info + 12) = 0;
}

/// <summary>
/// The request the conversion reads begins at +0: +4 mode, +8 site id.
/// </summary>
internal static void UpdateRequest(DConvertPathRequest* request) {
    *(int*)((byte*)request + 4) = *(int*)((byte*)request + 104);
    *(int*)((byte*)request + 8) = *(int*)((byte*)request + 120);
}

/// <summary>
/// The destructor: frees the engine handle as FreeSearchResultsHandle does, and the members'
/// buffers.
/// </summary>
internal static void DestroySearchResults(DSearchResults* results) {
    FreeSearchResultsHandle((dtsSearchResults*)results);
    FreeString((DString*)((byte*)results + 452));
    FreeString((DString*)((byte*)results + 496));
    FreeString((DString*)((byte*)results + 612));
    Clear((DStringSet*)((byte*)results + 520));
    Clear((DStringSet*)((byte*)results + 564));
}

/// <summary>
/// Makes item i the cached item at +44 and returns the engine's answer. When the engine refuses
/// item i, no item is cached: +488 holds -1 and the doc-info text pointer (+207) is 0.
/// </summary>
internal static int LoadItem(DSearchResults* results, int i) {
    int result = dtsSR_GetDocInfo(*(int*)((byte*)results + 4), i, (dtsSearchResultsItem*)((byte*)results + 44));
    if (result != 0) {
        i = -1;
        *(int*)((byte*)results + 207) = 0;
    }
    *(int*)((byte*)results + 488) = i;
    *((sbyte*)results + 516) = 0;
    *((sbyte*)results + 517) = 0;
    return result;
}

/// <summary>
/// Once per cached item, keeps the doc-info fields whose names begin with '_' at +564.
/// </summary>
internal static void ParseHiddenFields(DSearchResults* results) {
    if (*((byte*)results + 516) != 0) {
        return;
    }
    DStringSet* docInfo = (DStringSet*)((byte*)results + 520);
    DStringSet* hidden = (DStringSet*)((byte*)results + 564);
    EnsureDocInfoParsed(results);
    Clear(hidden);
    for (int i = 0; i + 1 < GetCount(docInfo); i += 2) {
        if (*GetString(docInfo, i) == 95) {
            Add(hidden, GetString(docInfo, i), -1);
            Add(hidden, GetString(docInfo, i + 1), -1);
        }
    }
    *((sbyte*)results + 516) = 1;
}

/// <summary>
/// The filter spec is the search request the results were made from.
/// </summary>
internal static void UpdateFilterSpec(DSearchResults* results) {
    AssignString((DStringProperty*)((byte*)results + 612), GetStringValue((DStringProperty*)((byte*)results + 452)));
}

/// <summary>
/// CIndexProgressWithBuffers: the dtsIndexProgressInfo (144 bytes) with room for its index path
/// at +144 and current file at +282. The merge and verify sections keep their info (48 and 32
/// bytes) and room for the index path at +8.
/// </summary>
private static void KeepText(byte* section, int field, int room, int roomSize) {
    sbyte* text = (sbyte*)*(int*)(section + field);
    SafeCopyString((sbyte*)section + room, text, roomSize);
    *(int*)(section + field) = text == null ? 0 : (int)(section + room);
}

internal static void CopyInfo(InternalApiIndexJob.CIndexProgressWithBuffers* section, dtsIndexProgressInfo* info) {
    memmove(section, info, 144u);
    KeepText((byte*)section, 16, 144, 138);
    KeepText((byte*)section, 24, 282, 138);
}

internal static void CopyInfo(InternalApiIndexJob.CMergeStatusWithBuffers* section, dtsMergeStatusInfo* info) {
    memmove(section, info, 48u);
    KeepText((byte*)section, 8, 48, 84);
}

internal static void CopyInfo(InternalApiIndexJob.CVerifyStatusWithBuffers* section, dtsVerifyStatusInfo* info) {
    memmove(section, info, 32u);
    KeepText((byte*)section, 8, 32, 100);
}

internal static void ClearInfo(InternalApiIndexJob.CIndexProgressWithBuffers* section) {
    ZeroBytes((byte*)section, 420);
}

internal static void ClearInfo(InternalApiIndexJob.CMergeStatusWithBuffers* section) {
    ZeroBytes((byte*)section, 132);
}

internal static void ClearInfo(InternalApiIndexJob.CVerifyStatusWithBuffers* section) {
    ZeroBytes((byte*)section, 132);
}

internal static void DestroyJobStatus(InternalApiIndexJob.CJobStatus* status) {
    ClearContents(status);
}

internal static void UpdateProgressInfo(CApiIndexJobForNet* job, dtsIndexProgressInfo* info) {
    IndexProgressInfo progress = GetProgressInfo((IndexProgressInfoRoot*)((byte*)job + 4748));
    progress.Step = (IndexingStep)(*(int*)((byte*)info + 4));
    progress.UpdateType = (MessageCode)(*(int*)((byte*)info + 8));
    progress.PercentDone = *(int*)((byte*)info + 12);
}

}
