// Stand-in for the native search engine's C API: no index or document stands behind it.
// This part holds the handle table and string helpers shared by all parts, the index cache, job
// options, word list builder, log and version.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

internal unsafe partial class Module1
{

internal const int EngineMajorVersion = 3, EngineMinorVersion = 1, EngineBuild = 27;

// Lines given to dtssAddToLog, in order.
internal static readonly List<string> EngineLogLines = new List<string>();

// One lock guards every table and object of the stand-in. Handles of all kinds share one table,
// numbered 1, 2, 3, ...; 0 is never handed out.
private static readonly object EngineLock = new object();
private static readonly Dictionary<int, object> EngineHandles = new Dictionary<int, object>();
private static int lastEngineHandle;

// Anything behind a handle. Native memory it hands out is kept here by kind and freed at the next
// call of the same kind on that handle, or when the handle is freed.
private class EngineObject {
    internal readonly Dictionary<string, List<IntPtr>> Owned = new Dictionary<string, List<IntPtr>>();
}

private static int EngineAdd(EngineObject o) {
    lastEngineHandle++;
    EngineHandles[lastEngineHandle] = o;
    return lastEngineHandle;
}

// Returns the object behind h when it is of kind T, else null.
private static T EngineGet<T>(int h) where T : EngineObject {
    object o;
    return EngineHandles.TryGetValue(h, out o) ? o as T : null;
}

private static void EngineFree<T>(int h) where T : EngineObject {
    lock (EngineLock) {
        T o = EngineGet<T>(h);
        if (o != null) {
            EngineHandles.Remove(h);
            foreach (string kind in o.Owned.Keys.ToArray()) {
                ReleaseOwned(o, kind);
            }
        }
    }
}

private static void ReleaseOwned(EngineObject o, string kind) {
    List<IntPtr> list;
    if (o.Owned.TryGetValue(kind, out list)) {
        list.ForEach(p => MemFree((void*)p));
        o.Owned.Remove(kind);
    }
}

private static void* Own(EngineObject o, string kind, void* p) {
    if (!o.Owned.ContainsKey(kind)) {
        o.Owned[kind] = new List<IntPtr>();
    }
    o.Owned[kind].Add((IntPtr)p);
    return p;
}

// Like AsString, but null stays null.
private static string FromNative(sbyte* p) {
    return p == null ? null : AsString(p);
}

// A NUL-terminated UTF-8 copy from MemAlloc, or null when MemAlloc fails.
private static sbyte* ToNative(string s) {
    byte[] bytes = Encoding.UTF8.GetBytes(s);
    sbyte* p = (sbyte*)MemAlloc((uint)bytes.Length + 1u);
    if (p != null) {
        Marshal.Copy(bytes, 0, (IntPtr)p, bytes.Length);
    }
    return p;
}

// A native int array from MemAlloc (at least one element, so an empty array is not null).
private static int* ToNative(int[] values) {
    int* p = (int*)MemAlloc((uint)Math.Max(1, values.Length) * 4u);
    if (p != null) {
        Marshal.Copy(values, 0, (IntPtr)p, values.Length);
    }
    return p;
}

// Copies s into a caller's buffer through SafeCopyString; nothing when dest is null or maxLen <= 0.
private static void CopyOut(string s, sbyte* dest, int maxLen) {
    if (dest == null || maxLen <= 0) {
        return;
    }
    sbyte* p = ToNative(s);
    SafeCopyString(dest, p, maxLen);
    MemFree(p);
}

internal static void dtssGetVersion(int* major, int* minor, int* build) {
    *major = EngineMajorVersion;
    *minor = EngineMinorVersion;
    *build = EngineBuild;
}

internal static void dtssAddToLog(sbyte* s) {
    string line = FromNative(s);
    if (line != null) {
        lock (EngineLock) {
            EngineLogLines.Add(line);
        }
    }
}

// No search ever opens an index in the stand-in, so the cache only keeps its options.
private sealed class EngineIndexCache : EngineObject {
    internal int MaxOpenIndexes, AutoCloseSeconds;
}

internal static uint dtsIndexCache_Alloc() {
    lock (EngineLock) {
        return (uint)EngineAdd(new EngineIndexCache());
    }
}

internal static void dtsIndexCache_Free(uint h) {
    EngineFree<EngineIndexCache>((int)h);
}

// o: +0 size, +4 max open indexes, +8 auto-close seconds.
internal static void dtsIndexCache_SetOptions(uint h, dtsIndexCacheOptions* o) {
    lock (EngineLock) {
        EngineIndexCache c = EngineGet<EngineIndexCache>((int)h);
        if (c != null) {
            c.MaxOpenIndexes = *(int*)((byte*)o + 4);
            c.AutoCloseSeconds = *(int*)((byte*)o + 8);
        }
    }
}

// s: +4 max open indexes, +8 auto-close seconds, +12 open index count (always 0). +0 is left alone.
internal static void dtsIndexCache_GetStatus(uint h, dtsIndexCacheStatus* s) {
    lock (EngineLock) {
        EngineIndexCache c = EngineGet<EngineIndexCache>((int)h);
        if (c != null) {
            *(int*)((byte*)s + 4) = c.MaxOpenIndexes;
            *(int*)((byte*)s + 8) = c.AutoCloseSeconds;
            *(int*)((byte*)s + 12) = 0;
        }
    }
}

// No index is open, so none is closed: returns 0.
internal static int dtsIndexCache_CloseIndex(uint h, sbyte* pattern) {
    return 0;
}

// The open index paths one a line, owned by the cache: none are open, so an empty string.
internal static sbyte* dtsIndexCache_GetOpenIndexes(uint h) {
    lock (EngineLock) {
        EngineIndexCache c = EngineGet<EngineIndexCache>((int)h);
        if (c == null) {
            return null;
        }
        ReleaseOwned(c, "open");
        return (sbyte*)Own(c, "open", ToNative(""));
    }
}

// Job options keep a native 64-byte copy of the options struct.
private sealed class EngineJobOptions : EngineObject {
    internal dtsOptions* Options;
}

internal static int dtsJO_Create(dtsOptions* o) {
    lock (EngineLock) {
        EngineJobOptions jo = new EngineJobOptions();
        jo.Options = (dtsOptions*)Own(jo, "options", MemAlloc(64u));
        if (jo.Options == null) {
            return 0;
        }
        *(int*)jo.Options = 64;
        if (o != null) {
            Copy(jo.Options, o, 64);
        }
        return EngineAdd(jo);
    }
}

internal static void dtsJO_GetOptions(uint h, dtsOptions* o) {
    lock (EngineLock) {
        EngineJobOptions jo = EngineGet<EngineJobOptions>((int)h);
        if (jo != null) {
            Copy(o, jo.Options, 64);
        }
    }
}

internal static void dtsJO_Free(uint h) {
    EngineFree<EngineJobOptions>((int)h);
}

// No index stands behind the builder, so its word lists are empty; it only keeps its flags.
private sealed class EngineWordListBuilder : EngineObject {
    internal int Flags;
}

internal static int dtsWLB_Alloc() {
    lock (EngineLock) {
        return EngineAdd(new EngineWordListBuilder());
    }
}

internal static void dtsWLB_Free(int h) {
    EngineFree<EngineWordListBuilder>(h);
}

internal static void dtsWLB_SetFlags(int h, int flags) {
    lock (EngineLock) {
        EngineWordListBuilder b = EngineGet<EngineWordListBuilder>(h);
        if (b != null) {
            b.Flags = flags;
        }
    }
}

internal static void dtsWLB_GetField(int h, int iWord, sbyte* buf, int bufSize) {
    CopyOut("", buf, bufSize);
}

internal static void dtsWLB_GetWord2(int h, int iWord, sbyte* buf, int bufSize, int* count, int* docCount) {
    CopyOut("", buf, bufSize);
    *count = 0;
    *docCount = 0;
}

}
