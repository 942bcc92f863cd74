using System.Text;

// Native objects for the tests, all from the library's own allocator, as the code keeps their
// addresses in 32-bit ints.
internal static unsafe class Native
{
	public static T* New<T>() where T : unmanaged
	{
		return (T*)Module1.MemAlloc((uint)sizeof(T));
	}

	public static sbyte* Text( string s )
	{
		byte[] bytes = Encoding.UTF8.GetBytes(s);
		byte* p = (byte*)Module1.MemAlloc((uint)bytes.Length + 1u);
		for (int i = 0; i < bytes.Length; i++)
		{
			p[i] = bytes[i];
		}
		return (sbyte*)p;
	}

	public static string Str( void* p )
	{
		return Module1.AsString((sbyte*)p);
	}

	public static int Int( void* p, int offset )
	{
		return *(int*)((byte*)p + offset);
	}

	public static void SetInt( void* p, int offset, int value )
	{
		*(int*)((byte*)p + offset) = value;
	}

	// a search results wrapper holding a new engine handle of its own
	public static T* Results<T>() where T : unmanaged
	{
		T* results = New<T>();
		SetInt(results, 4, Module1.dtsSR_Alloc());
		SetInt(results, 8, 1);
		return results;
	}
}
