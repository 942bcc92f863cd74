using System.Collections.Generic;
using System.Text;
using evveVan.Engine;

internal unsafe partial class Module1
{

/// <summary>
/// DString: +4 text length, +8 buffer size, +12 pointer to the NUL-terminated UTF-8 text in a
/// MemAlloc block. DWString is the same with 16-bit chars. DStringProperty begins with a DString
/// and keeps at +20 the char** of SetValueSource, which it points at its text after each change.
/// </summary>
private static int StrLen(sbyte* s) {
    int n = 0;
    if (s != null) {
        while (s[n] != 0) {
            n++;
        }
    }
    return n;
}

private static void ZeroBytes(byte* p, int count) {
    for (int i = 0; i < count; i++) {
        p[i] = 0;
    }
}

/// <summary>
/// Grows the buffer to at least size bytes, keeping the text.
/// </summary>
private static void Reserve(DString* s, int size) {
    int capacity = *(int*)((byte*)s + 8);
    if (capacity >= size) {
        return;
    }
    if (size < capacity * 2) {
        size = capacity * 2;
    }
    sbyte* buffer = (sbyte*)MemAlloc((uint)size);
    sbyte* old = (sbyte*)*(int*)((byte*)s + 12);
    if (old != null) {
        memmove(buffer, old, (uint)*(int*)((byte*)s + 4));
        MemFree(old);
    }
    *(int*)((byte*)s + 8) = size;
    *(int*)((byte*)s + 12) = (int)buffer;
}

private static void AppendBytes(DString* s, sbyte* text, int count) {
    int length = *(int*)((byte*)s + 4);
    Reserve(s, length + count + 1);
    sbyte* buffer = (sbyte*)*(int*)((byte*)s + 12);
    memmove(buffer + length, text, (uint)count);
    buffer[length + count] = 0;
    *(int*)((byte*)s + 4) = length + count;
}

private static void FreeString(DString* s) {
    MemFree((void*)*(int*)((byte*)s + 12));
    *(int*)((byte*)s + 4) = 0;
    *(int*)((byte*)s + 8) = 0;
    *(int*)((byte*)s + 12) = 0;
}

internal static void Assign(DString* s, sbyte* text) {
    *(int*)((byte*)s + 4) = 0;
    AppendBytes(s, text, StrLen(text));
}

internal static void Assign(DString* s, DString* other) {
    Assign(s, (sbyte*)*(int*)((byte*)other + 12));
}

internal static void Append(DString* s, int text, int count) {
    AppendBytes(s, (sbyte*)text, count);
}

internal static string AsString(DString* s) {
    return AsString((sbyte*)*(int*)((byte*)s + 12));
}

internal static string AsString(sbyte* s) {
    return s == null ? "" : new string(s, 0, StrLen(s), Encoding.UTF8);
}

/// <summary>
/// A null text assigns "".
/// </summary>
internal static void AssignString(DStringProperty* property, sbyte* text) {
    Assign((DString*)property, text);
    if (*(int*)((byte*)property + 20) != 0) {
        *(int*)*(int*)((byte*)property + 20) = *(int*)((byte*)property + 12);
    }
}

internal static void AssignString(DStringProperty* property, DStringProperty* other) {
    AssignString(property, GetStringValue(other));
}

internal static void AppendChar(DWString* s, char c) {
    int length = *(int*)((byte*)s + 4);
    int capacity = *(int*)((byte*)s + 8);
    if (length + 2 > capacity) {
        capacity = capacity < 8 ? 16 : capacity * 2;
        char* buffer = (char*)MemAlloc((uint)capacity * 2u);
        char* old = (char*)*(int*)((byte*)s + 12);
        if (old != null) {
            memmove(buffer, old, (uint)length * 2u);
            MemFree(old);
        }
        *(int*)((byte*)s + 8) = capacity;
        *(int*)((byte*)s + 12) = (int)buffer;
    }
    char* text = (char*)*(int*)((byte*)s + 12);
    text[length] = c;
    text[length + 1] = '\0';
    *(int*)((byte*)s + 4) = length + 1;
}

internal static sbyte* FindChar(sbyte* s, int c) {
    if (s != null) {
        for (; *s != 0; s++) {
            if (*s == c) {
                return s;
            }
        }
    }
    return null;
}

/// <summary>
/// Writes value's digits in radix (2 to 36) with a '-' for negatives, cut to size-1 characters
/// and NUL-terminated.
/// </summary>
internal static void I64_to_A(long value, sbyte* buf, int size, int radix) {
    if (buf == null || size < 1) {
        return;
    }
    char* digits = stackalloc char[65];
    int count = 0;
    ulong magnitude = value < 0L ? (ulong)(-(value + 1L)) + 1ul : (ulong)value;
    do {
        int digit = (int)(magnitude % (ulong)radix);
        digits[count++] = (char)(digit < 10 ? '0' + digit : 'a' + digit - 10);
        magnitude /= (ulong)radix;
    } while (magnitude != 0ul);
    if (value < 0L) {
        digits[count++] = '-';
    }
    int written = 0;
    while (count > 0 && written < size - 1) {
        buf[written++] = (sbyte)digits[--count];
    }
    buf[written] = 0;
}

private static readonly Dictionary<int, int> TypeNameText = new Dictionary<int, int>();

/// <summary>
/// The name of a document type id, as native text that stays valid; "" for an id without one.
/// </summary>
internal static sbyte* FileTypeDetail(int typeId) {
    string name;
    switch (typeId) {
        case (int)TypeId.Archive: name = "Archive"; break;
        case (int)TypeId.Html: name = "HTML"; break;
        case (int)TypeId.Pdf: name = "PDF"; break;
        case (int)TypeId.ArchiveItem: name = "Archive item"; break;
        default: name = ""; break;
    }
    lock (TypeNameText) {
        int text;
        if (!TypeNameText.TryGetValue(typeId, out text)) {
            byte[] bytes = Encoding.UTF8.GetBytes(name);
            text = (int)MemAlloc((uint)bytes.Length + 1u);
            for (int i = 0; i < bytes.Length; i++) {
                ((byte*)text)[i] = bytes[i];
            }
            TypeNameText[typeId] = text;
        }
        return (sbyte*)text;
    }
}

/// <summary>
/// DStringSet: +0 count, +4 capacity, +8 pointer to the array of string pointers, each string a
/// MemAlloc block of its own.
/// </summary>
internal static void Init(DStringSet* set) {
    ZeroBytes((byte*)set, 12);
}

internal static int GetCount(DStringSet* set) {
    return *(int*)set;
}

/// <summary>
/// The i-th string, or null when i is out of range.
/// </summary>
internal static sbyte* GetString(DStringSet* set, int i) {
    if (i < 0 || i >= *(int*)set) {
        return null;
    }
    return (sbyte*)((int*)*(int*)((byte*)set + 8))[i];
}

/// <summary>
/// Appends len bytes of s as a new string; len -1 takes the whole string.
/// </summary>
internal static void Add(DStringSet* set, sbyte* s, int len) {
    if (len < 0) {
        len = StrLen(s);
    }
    int count = *(int*)set;
    int capacity = *(int*)((byte*)set + 4);
    if (count == capacity) {
        capacity = capacity < 4 ? 8 : capacity * 2;
        int* items = (int*)MemAlloc((uint)capacity * 4u);
        int* old = (int*)*(int*)((byte*)set + 8);
        if (old != null) {
            memmove(items, old, (uint)count * 4u);
            MemFree(old);
        }
        *(int*)((byte*)set + 4) = capacity;
        *(int*)((byte*)set + 8) = (int)items;
    }
    sbyte* copy = (sbyte*)MemAlloc((uint)len + 1u);
    if (len > 0) {
        memmove(copy, s, (uint)len);
    }
    ((int*)*(int*)((byte*)set + 8))[count] = (int)copy;
    *(int*)set = count + 1;
}

internal static void Add(DStringSet* set, int value) {
    sbyte* text = stackalloc sbyte[16];
    I64_to_A(value, text, 16, 10);
    Add(set, text, -1);
}

internal static void Clear(DStringSet* set) {
    int* items = (int*)*(int*)((byte*)set + 8);
    for (int i = 0; i < *(int*)set; i++) {
        MemFree((void*)items[i]);
    }
    MemFree(items);
    Init(set);
}

/// <summary>
/// Fills the set from doc-info text, "name=value" lines as the engine gives them, name and value
/// in turn. A line without '=' is a name with an empty value.
/// </summary>
internal static void SetFromString(DStringSet* set, sbyte* text, int len) {
    Clear(set);
    if (text == null) {
        return;
    }
    if (len < 0) {
        len = StrLen(text);
    }
    int start = 0;
    while (start < len) {
        int end = start;
        while (end < len && text[end] != 10) {
            end++;
        }
        if (end > start) {
            int equals = start;
            while (equals < end && text[equals] != 61) {
                equals++;
            }
            Add(set, text + start, equals - start);
            Add(set, text + equals + (equals < end ? 1 : 0), end - equals - (equals < end ? 1 : 0));
        }
        start = end + 1;
    }
}

/// <summary>
/// DIntArray, UIntArray and DwordArray share one layout: +0 allocated size, +4 count, +8 buffer
/// of 4-byte elements.
/// </summary>
internal static void AllocBuffer(DIntArray* array, int n) {
    *(int*)((byte*)array + 8) = (int)MemAlloc((uint)n * 4u);
    *(int*)array = n;
}

internal static void AllocBuffer(UIntArray* array, int n) {
    AllocBuffer((DIntArray*)array, n);
}

internal static void AllocBuffer(DwordArray* array, int n) {
    AllocBuffer((DIntArray*)array, n);
}

internal static void AllocBits(DBitVector* vector, int count) {
    *(int*)vector = (int)MemAlloc((uint)(count + 31) / 32u * 4u);
    *(int*)((byte*)vector + 4) = count;
}

}
