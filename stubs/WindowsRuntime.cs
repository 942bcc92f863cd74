// Stand-in for the Windows and C++ runtime pieces the wrapper calls: critical sections, thread
// handles, _endthreadex and the exception_ptr copy. A critical section keeps a handle to a managed
// lock object; nothing in the wrapper enters one.
using System;
using System.Runtime.InteropServices;
using System.Threading;

[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct _RTL_CRITICAL_SECTION { }

internal unsafe partial class Module1
{

internal static void InitializeCriticalSection(_RTL_CRITICAL_SECTION* section) {
    *(int*)section = (int)GCHandle.ToIntPtr(GCHandle.Alloc(new object()));
}

internal static void DeleteCriticalSection(_RTL_CRITICAL_SECTION* section) {
    if (*(int*)section != 0) {
        GCHandle.FromIntPtr(new IntPtr(*(int*)section)).Free();
        *(int*)section = 0;
    }
}

internal static int CloseHandle(uint handle) {
    return 1;
}

/// <summary>
/// Ends the calling thread, as the C runtime's _endthreadex does.
/// </summary>
internal static void _endthreadex(uint exitCode) {
    Thread.CurrentThread.Abort();
}

/// <summary>
/// An exception_ptr is two pointers; the copy shares what the source points at.
/// </summary>
internal static void __ExceptionPtrCopy(void* dest, void* source) {
    memmove(dest, source, 8u);
}

}
