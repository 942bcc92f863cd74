// Stand-in for the native search engine's C API: no index or document stands behind it.
// This part holds the search filters (dtsSF_*): an ordered list of indexes, each a path and a set of
// selected document ids.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

internal unsafe partial class Module1
{

private sealed class EngineFilterIndex {
    internal string Path;
    internal SortedSet<uint> Ids = new SortedSet<uint>();
}

private sealed class EngineFilter : EngineObject {
    internal readonly List<EngineFilterIndex> Indexes = new List<EngineFilterIndex>();

    // Paths compare ignoring case; -1 when the filter lacks the path.
    internal int Find(string path) {
        return Indexes.FindIndex(x => string.Equals(x.Path, path, StringComparison.OrdinalIgnoreCase));
    }

    // The position of path, added at the end when the filter lacks it.
    internal int Add(string path) {
        int i = Find(path);
        if (i < 0) {
            Indexes.Add(new EngineFilterIndex { Path = path });
            i = Indexes.Count - 1;
        }
        return i;
    }

    internal EngineFilterIndex At(int i) {
        return i >= 0 && i < Indexes.Count ? Indexes[i] : null;
    }
}

// First line of a filter file; each further line is an index path, a tab and the selected ids
// separated by commas.
private const string FilterFileHeader = "SearchFilter";

private static EngineFilterIndex EngineFilterIndexAt(uint h, int i) {
    EngineFilter f = EngineGet<EngineFilter>((int)h);
    return f != null ? f.At(i) : null;
}

internal static int dtsSF_Alloc() {
    lock (EngineLock) {
        return EngineAdd(new EngineFilter());
    }
}

internal static void dtsSF_Free(uint h) {
    EngineFree<EngineFilter>((int)h);
}

internal static int dtsSF_Copy(int h) {
    lock (EngineLock) {
        EngineFilter f = EngineGet<EngineFilter>(h);
        if (f == null) {
            return 0;
        }
        EngineFilter copy = new EngineFilter();
        foreach (EngineFilterIndex x in f.Indexes) {
            copy.Indexes.Add(new EngineFilterIndex { Path = x.Path, Ids = new SortedSet<uint>(x.Ids) });
        }
        return EngineAdd(copy);
    }
}

internal static int dtsSF_AddIndex(int h, sbyte* path) {
    lock (EngineLock) {
        EngineFilter f = EngineGet<EngineFilter>(h);
        if (f == null || path == null) {
            return -1;
        }
        return f.Add(FromNative(path));
    }
}

internal static int dtsSF_GetIndexCount(int h) {
    lock (EngineLock) {
        EngineFilter f = EngineGet<EngineFilter>(h);
        return f != null ? f.Indexes.Count : -1;
    }
}

internal static void* dtsSF_GetIndexPath(int h, int i) {
    lock (EngineLock) {
        EngineFilter f = EngineGet<EngineFilter>(h);
        EngineFilterIndex x = f != null ? f.At(i) : null;
        if (x == null) {
            return null;
        }
        ReleaseOwned(f, "path");
        return Own(f, "path", ToNative(x.Path));
    }
}

// A native int array: the count, then the selected ids in ascending order.
internal static void* dtsSF_GetItems(int h, int i) {
    lock (EngineLock) {
        EngineFilter f = EngineGet<EngineFilter>(h);
        EngineFilterIndex x = f != null ? f.At(i) : null;
        if (x == null) {
            return null;
        }
        ReleaseOwned(f, "items");
        return Own(f, "items", ToNative(new[] { x.Ids.Count }.Concat(x.Ids.Select(id => (int)id)).ToArray()));
    }
}

internal static void dtsSF_SelectItems(uint h, int i, uint first, uint last, int fSelected) {
    lock (EngineLock) {
        EngineFilterIndex x = EngineFilterIndexAt(h, i);
        if (x == null) {
            return;
        }
        if (fSelected != 0) {
            for (ulong id = first; id <= last; id++) {
                x.Ids.Add((uint)id);
            }
        } else {
            x.Ids.RemoveWhere(id => id >= first && id <= last);
        }
    }
}

internal static void dtsSF_SetSelections(uint h, int i, uint* ids, uint count, int fSelected) {
    lock (EngineLock) {
        EngineFilterIndex x = EngineFilterIndexAt(h, i);
        if (x == null || ids == null) {
            return;
        }
        for (uint n = 0; n < count; n++) {
            if (fSelected != 0) {
                x.Ids.Add(ids[n]);
            } else {
                x.Ids.Remove(ids[n]);
            }
        }
    }
}

internal static void dtsSF_SelectNone(uint h, int i) {
    lock (EngineLock) {
        EngineFilterIndex x = EngineFilterIndexAt(h, i);
        if (x != null) {
            x.Ids.Clear();
        }
    }
}

// The stand-in's indexes hold no documents, so there are none to add: the selection stays as it is.
internal static void dtsSF_SelectAll(uint h, int i) {
}

// A search over an index with no documents finds none, so nothing is selected or deselected.
internal static void dtsSF_SelectItemsBySearch(uint h, int i, dtsSearchJob* job, int fSelected) {
}

// Or adds other's indexes that h lacks and unions the id sets; And intersects the sets of shared
// paths and empties h's indexes that other lacks; AndNot removes other's ids from shared paths.
internal static void dtsSF_Or(int h, int other) {
    CombineFilters(h, other, true, (x, ids) => x.UnionWith(ids));
}

internal static void dtsSF_And(int h, int other) {
    CombineFilters(h, other, false, (x, ids) => x.IntersectWith(ids));
}

internal static void dtsSF_AndNot(int h, int other) {
    CombineFilters(h, other, false, (x, ids) => x.ExceptWith(ids));
}

// Applies op to each index of h with the ids other holds for the same path (none when it lacks it),
// after adding other's indexes that h lacks when addMissing is set.
private static void CombineFilters(int h, int other, bool addMissing, Action<SortedSet<uint>, uint[]> op) {
    lock (EngineLock) {
        EngineFilter f = EngineGet<EngineFilter>(h), o = EngineGet<EngineFilter>(other);
        if (f == null || o == null) {
            return;
        }
        if (addMissing) {
            o.Indexes.ForEach(y => f.Add(y.Path));
        }
        foreach (EngineFilterIndex x in f.Indexes) {
            EngineFilterIndex y = o.At(o.Find(x.Path));
            op(x.Ids, y != null ? y.Ids.ToArray() : new uint[0]);
        }
    }
}

// 1 when both have the same paths (ignoring case) in the same order with the same id sets, else 0.
internal static int dtsSF_Equals(int h, int other) {
    lock (EngineLock) {
        EngineFilter f = EngineGet<EngineFilter>(h), o = EngineGet<EngineFilter>(other);
        if (f == null || o == null || f.Indexes.Count != o.Indexes.Count) {
            return 0;
        }
        for (int i = 0; i < f.Indexes.Count; i++) {
            if (!string.Equals(f.Indexes[i].Path, o.Indexes[i].Path, StringComparison.OrdinalIgnoreCase)
                    || !f.Indexes[i].Ids.SetEquals(o.Indexes[i].Ids)) {
                return 0;
            }
        }
        return 1;
    }
}

// 0 on success; -1 for a bad handle, a path holding a tab or line break, or an unwritable file.
internal static int dtsSF_Write(uint h, sbyte* fileName) {
    lock (EngineLock) {
        EngineFilter f = EngineGet<EngineFilter>((int)h);
        string name = FromNative(fileName);
        if (f == null || name == null || f.Indexes.Any(x => x.Path.IndexOfAny(new[] { '\t', '\r', '\n' }) >= 0)) {
            return -1;
        }
        StringBuilder text = new StringBuilder(FilterFileHeader).Append('\n');
        foreach (EngineFilterIndex x in f.Indexes) {
            text.Append(x.Path).Append('\t').Append(JoinNumbers(x.Ids)).Append('\n');
        }
        try {
            File.WriteAllText(name, text.ToString(), new UTF8Encoding(false));
            return 0;
        } catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException) {
            return -1;
        }
    }
}

// A new filter handle (as a pointer) read from a file dtsSF_Write wrote, or null when the file is
// missing, unreadable or not in that format.
internal static void* dtsSF_Read(sbyte* fileName) {
    string name = FromNative(fileName);
    if (name == null) {
        return null;
    }
    EngineFilter f = new EngineFilter();
    try {
        string[] lines = File.ReadAllLines(name, Encoding.UTF8);
        if (lines.Length == 0 || lines[0] != FilterFileHeader) {
            return null;
        }
        for (int n = 1; n < lines.Length; n++) {
            int tab = lines[n].IndexOf('\t');
            if (tab < 0) {
                return null;
            }
            SortedSet<uint> ids = f.Indexes[f.Add(lines[n].Substring(0, tab))].Ids;
            foreach (string id in SplitNumbers(lines[n].Substring(tab + 1))) {
                ids.Add(uint.Parse(id, NumberStyles.None, CultureInfo.InvariantCulture));
            }
        }
    } catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException
            || e is NotSupportedException || e is FormatException || e is OverflowException) {
        return null;
    }
    lock (EngineLock) {
        return (void*)EngineAdd(f);
    }
}

// Numbers separated by commas, as filter files, URL-encoded items and XML hold them.
private static string JoinNumbers<T>(IEnumerable<T> values) where T : IFormattable {
    return string.Join(",", values.Select(v => v.ToString(null, CultureInfo.InvariantCulture)));
}

private static string[] SplitNumbers(string s) {
    return s.Length == 0 ? new string[0] : s.Split(',');
}

}
