using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{

[DllImport("libc")]
internal static extern void* memmove(void* dest, void* source, ulong count);

[DllImport("libc", EntryPoint = "strcasecmp")]
internal static extern int _stricmp(sbyte* a, sbyte* b);

[DllImport("libc")]
internal static extern int isspace(int ch);

[DllImport("libc")]
internal static extern sbyte* strrchr(sbyte* s, int ch);

[DllImport("libc")]
internal static extern int clock();

[DllImport("libc")]
private static extern IntPtr mmap(IntPtr addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);

/// <summary>
/// The code keeps every native pointer in a 32-bit int, so all the memory whose address it stores
/// comes from one region below 0x80000000, reserved with mmap at a fixed low hint. Each block has
/// its size in the 8 bytes before it; freed blocks are kept by size and handed out again.
/// </summary>
private const uint HeapSize = 0x20000000u;
private static readonly long[] HeapHints = { 0x20000000L, 0x40000000L, 0x10000000L, 0x50000000L };
private static readonly object HeapLock = new object();
private static readonly Dictionary<uint, Stack<uint>> FreeBlocks = new Dictionary<uint, Stack<uint>>();
private static uint HeapBase;
private static uint HeapTop;

private static void ReserveHeap() {
    foreach (long hint in HeapHints) {
        // PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS | MAP_NORESERVE: the same numbers on
        // x86-64 and arm64 Linux. The kernel may place the region elsewhere, so the result is checked.
        long at = (long)mmap(new IntPtr(hint), new UIntPtr(HeapSize), 3, 0x02 | 0x20 | 0x4000, -1, IntPtr.Zero);
        if (at > 0 && at + HeapSize <= 0x80000000L) {
            HeapBase = (uint)at;
            HeapTop = HeapBase;
            return;
        }
    }
    throw new OutOfMemoryException("no native memory below 0x80000000");
}

/// <summary>
/// Returns size zeroed bytes below 0x80000000, or null when the region cannot hold them.
/// </summary>
internal static void* MemAlloc(uint size) {
    if (size > HeapSize - 16u) {
        return null;
    }
    uint rounded = (size + 15u) & ~15u;
    lock (HeapLock) {
        if (HeapBase == 0u) {
            ReserveHeap();
        }
        uint block;
        Stack<uint> reuse;
        if (FreeBlocks.TryGetValue(rounded, out reuse) && reuse.Count > 0) {
            block = reuse.Pop();
        } else {
            if (HeapTop - HeapBase > HeapSize - 16u - rounded) {
                return null;
            }
            block = HeapTop + 16u;
            HeapTop = block + rounded;
            *(uint*)(block - 8u) = rounded;
        }
        ZeroBytes((byte*)block, (int)rounded);
        return (void*)block;
    }
}

/// <summary>
/// Gives a block from MemAlloc back; null is allowed and does nothing.
/// </summary>
internal static void MemFree(void* p) {
    if (p == null) {
        return;
    }
    uint block = (uint)p;
    lock (HeapLock) {
        uint rounded = *(uint*)(block - 8u);
        Stack<uint> reuse;
        if (!FreeBlocks.TryGetValue(rounded, out reuse)) {
            reuse = new Stack<uint>();
            FreeBlocks[rounded] = reuse;
        }
        reuse.Push(block);
    }
}

internal static void delete(void* p) {
    MemFree(p);
}

internal static void DeleteArray(uint p) {
    MemFree((void*)p);
}

}
