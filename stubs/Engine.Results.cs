// Stand-in for the native search engine's C API: no index or document stands behind it.
// This part holds the search results (dtsSR_*): an ordered list of items plus the request text and
// two search flags. An item's file name, title, type and fields are only what was carried in
// through dtsSR_UrlDecodeItem or dtsSR_SerializeFromXml; otherwise they are empty.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Xml.Linq;

internal unsafe partial class Module1
{

// dtsSR_Sort flags: bit value 1 sorts descending; bit value 2 sorts by hit count instead of by the
// sort key or user field.
internal const int SortDescending = 1, SortByHitCount = 2;

private sealed class EngineResultItem {
    internal string Index = "", SortKey = "", Name = "", Title = "";
    internal int DocId, TypeId;
    internal int[] Hits = new int[0];
    internal List<KeyValuePair<string, string>> Fields = new List<KeyValuePair<string, string>>();

    internal EngineResultItem Clone() {
        EngineResultItem c = (EngineResultItem)MemberwiseClone();
        c.Hits = (int[])Hits.Clone();
        c.Fields = new List<KeyValuePair<string, string>>(Fields);
        return c;
    }

    // An item is one document: its index path (ignoring case) and doc id.
    internal string Key {
        get { return Index.ToUpperInvariant() + "\n" + DocId.ToString(CultureInfo.InvariantCulture); }
    }

    // The first field of that name (ignoring case), "" when the item lacks it.
    internal string FieldValue(string name) {
        return Fields.Where(f => string.Equals(f.Key, name, StringComparison.OrdinalIgnoreCase)).Select(f => f.Value).FirstOrDefault() ?? "";
    }

    // The doc-info text: "name=value\n" per field, in order. Src code parses this format.
    internal string DocInfo {
        get { return string.Concat(Fields.Select(f => f.Key + "=" + f.Value + "\n")); }
    }
}

private sealed class EngineResults : EngineObject {
    internal string Request = "";
    internal int Flags, Flags2;
    internal List<EngineResultItem> Items = new List<EngineResultItem>();

    internal EngineResultItem At(int i) {
        return i >= 0 && i < Items.Count ? Items[i] : null;
    }
}

private static EngineResultItem EngineResultItemAt(int h, int i) {
    EngineResults r = EngineGet<EngineResults>(h);
    return r != null ? r.At(i) : null;
}

private static int ParseNumber(string s) {
    return int.Parse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
}

internal static int dtsSR_Alloc() {
    lock (EngineLock) {
        return EngineAdd(new EngineResults());
    }
}

internal static void dtsSR_Free(int h) {
    EngineFree<EngineResults>(h);
}

internal static int dtsSR_Copy(int h) {
    lock (EngineLock) {
        EngineResults r = EngineGet<EngineResults>(h);
        if (r == null) {
            return 0;
        }
        EngineResults copy = new EngineResults { Request = r.Request, Flags = r.Flags, Flags2 = r.Flags2 };
        copy.Items = r.Items.Select(x => x.Clone()).ToList();
        return EngineAdd(copy);
    }
}

// docCount and totalDocCount are both the item count (no search stands behind the results); hitCount
// is the sum of the items' hit counts. Zeros for an unknown handle.
internal static void dtsSR_GetCounts(int h, int* docCount, int* hitCount, int* totalDocCount) {
    lock (EngineLock) {
        EngineResults r = EngineGet<EngineResults>(h);
        *docCount = r != null ? r.Items.Count : 0;
        *hitCount = r != null ? r.Items.Sum(x => x.Hits.Length) : 0;
        *totalDocCount = *docCount;
    }
}

internal static void dtsSR_GetSearchFlags(int h, int* flags, int* flags2) {
    lock (EngineLock) {
        EngineResults r = EngineGet<EngineResults>(h);
        *flags = r != null ? r.Flags : 0;
        *flags2 = r != null ? r.Flags2 : 0;
    }
}

internal static void dtsSR_GetSearchRequest(int h, sbyte* dest, int maxLen) {
    lock (EngineLock) {
        EngineResults r = EngineGet<EngineResults>(h);
        if (r != null) {
            CopyOut(r.Request, dest, maxLen);
        }
    }
}

internal static void dtsSR_GetSearchRequest(uint h, int dest, int maxLen) {
    dtsSR_GetSearchRequest((int)h, (sbyte*)dest, maxLen);
}

// Adds count items with no hits; 0, or -1 for a bad handle or arguments.
internal static int dtsSR_AddItems(int h, sbyte* index, int count, int* docIds) {
    lock (EngineLock) {
        EngineResults r = EngineGet<EngineResults>(h);
        if (r == null || index == null || count < 0 || (docIds == null && count > 0)) {
            return -1;
        }
        string path = FromNative(index);
        for (int n = 0; n < count; n++) {
            r.Items.Add(new EngineResultItem { Index = path, DocId = docIds[n] });
        }
        return 0;
    }
}

internal static int dtsSR_AddItem(int h, sbyte* index, int docId, int hitCount, int* hits) {
    lock (EngineLock) {
        EngineResults r = EngineGet<EngineResults>(h);
        if (r == null || index == null || hitCount < 0 || (hits == null && hitCount > 0)) {
            return -1;
        }
        EngineResultItem item = new EngineResultItem { Index = FromNative(index), DocId = docId, Hits = new int[hitCount] };
        for (int i = 0; i < hitCount; i++) {
            item.Hits[i] = hits[i];
        }
        r.Items.Add(item);
        return 0;
    }
}

// Appends copies of other's items for documents h lacks.
internal static void dtsSR_UnionWith(int h, int other) {
    lock (EngineLock) {
        EngineResults r = EngineGet<EngineResults>(h), o = EngineGet<EngineResults>(other);
        if (r == null || o == null) {
            return;
        }
        HashSet<string> have = new HashSet<string>(r.Items.Select(x => x.Key));
        foreach (EngineResultItem x in o.Items.ToArray()) {
            if (have.Add(x.Key)) {
                r.Items.Add(x.Clone());
            }
        }
    }
}

// h's items become copies of a's items for documents b also has; h's request and flags stay.
internal static void dtsSR_IntersectionOf(int h, int a, int b) {
    lock (EngineLock) {
        EngineResults r = EngineGet<EngineResults>(h), ra = EngineGet<EngineResults>(a), rb = EngineGet<EngineResults>(b);
        if (r == null || ra == null || rb == null) {
            return;
        }
        HashSet<string> inB = new HashSet<string>(rb.Items.Select(x => x.Key));
        r.Items = ra.Items.Where(x => inB.Contains(x.Key)).Select(x => x.Clone()).ToList();
    }
}

internal static void dtsSR_SetSortKey(int h, int i, sbyte* key) {
    lock (EngineLock) {
        EngineResultItem item = EngineResultItemAt(h, i);
        if (item != null) {
            item.SortKey = FromNative(key) ?? "";
        }
    }
}

// Stable sort. SortByHitCount sorts by hit count; otherwise a non-empty userField sorts by that
// field's value ("" when an item lacks it), else by the sort key; strings compare ordinally,
// ignoring case. SortDescending reverses the order.
internal static void dtsSR_Sort(int h, int flags, sbyte* userField) {
    lock (EngineLock) {
        EngineResults r = EngineGet<EngineResults>(h);
        if (r == null) {
            return;
        }
        bool descending = (flags & SortDescending) != 0;
        if ((flags & SortByHitCount) != 0) {
            Func<EngineResultItem, int> hitCount = x => x.Hits.Length;
            r.Items = (descending ? r.Items.OrderByDescending(hitCount) : r.Items.OrderBy(hitCount)).ToList();
        } else {
            string field = FromNative(userField);
            Func<EngineResultItem, string> key = x => string.IsNullOrEmpty(field) ? x.SortKey : x.FieldValue(field);
            StringComparer cmp = StringComparer.OrdinalIgnoreCase;
            r.Items = (descending ? r.Items.OrderByDescending(key, cmp) : r.Items.OrderBy(key, cmp)).ToList();
        }
    }
}

// Fills the native item (+0, its size, is left alone); 0, or -1 when i is out of range. The strings
// and arrays belong to h until the next dtsSR_GetDocInfo on h or dtsSR_Free.
internal static int dtsSR_GetDocInfo(int h, int i, dtsSearchResultsItem* item) {
    lock (EngineLock) {
        EngineResults r = EngineGet<EngineResults>(h);
        EngineResultItem x = r != null ? r.At(i) : null;
        if (x == null || item == null) {
            return -1;
        }
        ReleaseOwned(r, "docinfo");
        byte* p = (byte*)item;
        sbyte* name = (sbyte*)Own(r, "docinfo", ToNative(x.Name));
        *(int*)(p + 4) = x.DocId;
        *(int*)(p + 8) = (int)name;
        *(int*)(p + 12) = (int)Own(r, "docinfo", ToNative(x.Title));
        *(int*)(p + 16) = (int)name;
        *(int*)(p + 20) = (int)Own(r, "docinfo", ToNative(x.Index));
        *(int*)(p + 24) = x.Hits.Length;
        *(int*)(p + 28) = (int)Own(r, "docinfo", ToNative(x.Hits));
        *(int*)(p + 67) = x.TypeId;
        *(int*)(p + 163) = (int)Own(r, "docinfo", ToNative(x.DocInfo));
        *(int*)(p + 195) = (int)Own(r, "docinfo", ToNative(new[] { r.Flags }));
        return 0;
    }
}

// Copies the doc-info text into buf and returns its full length in bytes, -1 when out of range.
internal static int dtsSR_GetDocInfoStrings(int h, int i, sbyte* buf, int bufSize) {
    lock (EngineLock) {
        EngineResultItem x = EngineResultItemAt(h, i);
        if (x == null) {
            return -1;
        }
        string text = x.DocInfo;
        CopyOut(text, buf, bufSize);
        return Encoding.UTF8.GetByteCount(text);
    }
}

// An item as a URL query string: index, docId, hits (comma-separated), sortKey, name, title, typeId,
// then one "f.NAME=VALUE" per field in order; every name and value through Uri.EscapeDataString.
private static string UrlEncode(EngineResultItem x) {
    StringBuilder s = new StringBuilder();
    s.Append("index=").Append(Uri.EscapeDataString(x.Index));
    s.Append("&docId=").Append(x.DocId.ToString(CultureInfo.InvariantCulture));
    s.Append("&hits=").Append(JoinNumbers(x.Hits));
    s.Append("&sortKey=").Append(Uri.EscapeDataString(x.SortKey));
    s.Append("&name=").Append(Uri.EscapeDataString(x.Name));
    s.Append("&title=").Append(Uri.EscapeDataString(x.Title));
    s.Append("&typeId=").Append(x.TypeId.ToString(CultureInfo.InvariantCulture));
    foreach (KeyValuePair<string, string> field in x.Fields) {
        s.Append("&f.").Append(Uri.EscapeDataString(field.Key)).Append('=').Append(Uri.EscapeDataString(field.Value));
    }
    return s.ToString();
}

// The item a UrlEncode string holds, or null when it does not parse. index and docId are required.
private static EngineResultItem UrlDecode(string s) {
    EngineResultItem x = new EngineResultItem();
    bool hasIndex = false, hasDocId = false;
    try {
        foreach (string part in s.Split('&')) {
            int eq = part.IndexOf('=');
            if (eq < 0) {
                return null;
            }
            string key = Uri.UnescapeDataString(part.Substring(0, eq));
            string value = Uri.UnescapeDataString(part.Substring(eq + 1));
            switch (key) {
            case "index": x.Index = value; hasIndex = true; break;
            case "docId": x.DocId = ParseNumber(value); hasDocId = true; break;
            case "hits": x.Hits = SplitNumbers(value).Select(ParseNumber).ToArray(); break;
            case "sortKey": x.SortKey = value; break;
            case "name": x.Name = value; break;
            case "title": x.Title = value; break;
            case "typeId": x.TypeId = ParseNumber(value); break;
            default:
                if (!key.StartsWith("f.", StringComparison.Ordinal)) {
                    return null;
                }
                x.Fields.Add(new KeyValuePair<string, string>(key.Substring(2), value));
                break;
            }
        }
    } catch (Exception e) when (e is FormatException || e is OverflowException) {
        return null;
    }
    return hasIndex && hasDocId ? x : null;
}

// Writes the URL-encoded item into dest; its length, or -1 when i is out of range or it does not
// fit in maxLen bytes with its terminator.
internal static int dtsSR_UrlEncodeItem(int h, int i, sbyte* dest, int maxLen) {
    lock (EngineLock) {
        EngineResultItem x = EngineResultItemAt(h, i);
        string text = x != null ? UrlEncode(x) : null;
        if (text == null || dest == null || text.Length >= maxLen) {
            return -1;
        }
        CopyOut(text, dest, maxLen);
        return text.Length;
    }
}

// A native copy of the URL-encoded item, owned by h until the next call; null when i is out of range
// or the text does not fit in maxLen. No flag changes the encoding in the stand-in.
internal static void* dtsSR_UrlEncodeItem2(int h, int i, int maxLen, int flags) {
    lock (EngineLock) {
        EngineResults r = EngineGet<EngineResults>(h);
        EngineResultItem x = r != null ? r.At(i) : null;
        if (x == null) {
            return null;
        }
        ReleaseOwned(r, "url");
        string text = UrlEncode(x);
        return text.Length < maxLen ? Own(r, "url", ToNative(text)) : null;
    }
}

// 0, and the items become the single decoded item; -1, contents unchanged, when s does not parse.
internal static int dtsSR_UrlDecodeItem(int h, sbyte* s) {
    lock (EngineLock) {
        EngineResults r = EngineGet<EngineResults>(h);
        string text = FromNative(s);
        EngineResultItem x = r != null && text != null ? UrlDecode(text) : null;
        if (x == null) {
            return -1;
        }
        r.Items = new List<EngineResultItem> { x };
        return 0;
    }
}

// <SearchResults request="" flags="0" flags2="0"> holding one <Item index docId hits sortKey
// name title typeId> per item, each holding one <Field name value/> per field in order.
private static XElement ToXml(EngineResultItem x) {
    return new XElement("Item",
        new XAttribute("index", x.Index),
        new XAttribute("docId", x.DocId),
        new XAttribute("hits", JoinNumbers(x.Hits)),
        new XAttribute("sortKey", x.SortKey),
        new XAttribute("name", x.Name),
        new XAttribute("title", x.Title),
        new XAttribute("typeId", x.TypeId),
        x.Fields.Select(f => new XElement("Field", new XAttribute("name", f.Key), new XAttribute("value", f.Value))));
}

private static string XmlValue(XElement e, string name, string absent) {
    string value = (string)e.Attribute(name) ?? absent;
    if (value == null) {
        throw new FormatException("missing attribute " + name);
    }
    return value;
}

private static EngineResultItem FromXml(XElement e) {
    EngineResultItem x = new EngineResultItem {
        Index = XmlValue(e, "index", null),
        DocId = ParseNumber(XmlValue(e, "docId", null)),
        Hits = SplitNumbers(XmlValue(e, "hits", "")).Select(ParseNumber).ToArray(),
        SortKey = XmlValue(e, "sortKey", ""),
        Name = XmlValue(e, "name", ""),
        Title = XmlValue(e, "title", ""),
        TypeId = ParseNumber(XmlValue(e, "typeId", "0"))
    };
    foreach (XElement f in e.Elements("Field")) {
        x.Fields.Add(new KeyValuePair<string, string>(XmlValue(f, "name", null), XmlValue(f, "value", "")));
    }
    return x;
}

// Native XML text of the request, both flags and the items (all when iItem < 0, else that one),
// owned by h until the next call; null when iItem is out of range or a string cannot go into XML.
internal static void* dtsSR_SerializeAsXml(int h, int iItem) {
    lock (EngineLock) {
        EngineResults r = EngineGet<EngineResults>(h);
        if (r == null || iItem >= r.Items.Count) {
            return null;
        }
        ReleaseOwned(r, "xml");
        XElement root = new XElement("SearchResults",
            new XAttribute("request", r.Request),
            new XAttribute("flags", r.Flags),
            new XAttribute("flags2", r.Flags2),
            (iItem < 0 ? r.Items : r.Items.GetRange(iItem, 1)).Select(ToXml));
        try {
            return Own(r, "xml", ToNative(root.ToString(SaveOptions.DisableFormatting)));
        } catch (ArgumentException) {
            return null;
        }
    }
}

// Replaces request, flags and items with what the XML holds; malformed XML leaves them unchanged.
internal static void dtsSR_SerializeFromXml(int h, sbyte* xml) {
    lock (EngineLock) {
        EngineResults r = EngineGet<EngineResults>(h);
        string text = FromNative(xml);
        if (r == null || text == null) {
            return;
        }
        try {
            XElement root = XElement.Parse(text);
            int flags = ParseNumber(XmlValue(root, "flags", "0")), flags2 = ParseNumber(XmlValue(root, "flags2", "0"));
            List<EngineResultItem> items = root.Elements("Item").Select(FromXml).ToList();
            if (root.Name == "SearchResults") {
                r.Request = XmlValue(root, "request", "");
                r.Flags = flags;
                r.Flags2 = flags2;
                r.Items = items;
            }
        } catch (Exception e) when (e is XmlException || e is FormatException || e is OverflowException) {
        }
    }
}

// A new filter handle (as a pointer): one index per distinct index path in first-seen order, each
// with its items' doc ids selected. Null for an unknown handle.
internal static void* dtsSR_GetSelections(int h) {
    lock (EngineLock) {
        EngineResults r = EngineGet<EngineResults>(h);
        if (r == null) {
            return null;
        }
        EngineFilter f = new EngineFilter();
        foreach (EngineResultItem x in r.Items) {
            f.Indexes[f.Add(x.Index)].Ids.Add((uint)x.DocId);
        }
        return (void*)EngineAdd(f);
    }
}

// A report needs the documents' text; no document stands behind the stand-in, so nothing is made.
internal static void dtsSR_MakeReport(int h, dtsSearchReportJob* reportJob) {
}

// Highlighting needs a PDF document; none stands behind the stand-in, so no file is made.
internal static void dtsSR_MakePdfHighlightFile(int h, int i, sbyte* fn, sbyte* tempFilename) {
}

internal static void* dtsSR_MakePdfWebHighlightFile(int h, int i, sbyte* tempFilename) {
    return null;
}

}
