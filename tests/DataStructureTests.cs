/*
 * Exercises the native containers and string helpers directly on raw memory from Native.New and
 * Module1.MemAlloc, reading results back by byte offset. Each test builds, changes and frees its
 * arrays, bit vectors, sets, string properties or copied records, so the offsets asserted here are
 * the layout those helpers rely on.
 */
using Xunit;

public unsafe class DataStructureTests
{
	// size floor 1, pending buffer adopted once, buffers dropped; out-of-range bits map to bit 0
	[Fact]
	public void ArraysAndBitVectors()
	{
		DIntArray* a = Module1.InitArray(Native.New<DIntArray>(), 0);
		UIntArray* b = Module1.InitArray(Native.New<UIntArray>(), -5);
		DwordArray* w = Module1.Init(Native.New<DwordArray>(), 0);
		Assert.Equal(new[] { 1, 1, 1 }, new[] { Native.Int(a, 0), Native.Int(b, 0), Native.Int(w, 0) });
		int* pa = (int*)Module1.MemAlloc(12);
		uint* pb = (uint*)Module1.MemAlloc(8);
		Module1.SetPendingBuffer(a, pa);
		// The swap takes its size argument, 3 or 2, into offset 0 and clears the pending slot at
		// offset 20.
		Module1.SwapInPendingBuffer(a, 3);
		Module1.SetPendingBuffer(b, pb);
		Module1.SwapInPendingBuffer(b, 2);
		Assert.True(pa == Module1.GetData((DIntArray*)a) && pb == Module1.GetData(b));
		Assert.Equal(new[] { 3, 0, 2, 0 }, new[] { Native.Int(a, 0), Native.Int(a, 20), Native.Int(b, 0), Native.Int(b, 20) });
		Native.SetInt(a, 4, 2);
		Native.SetInt(b, 4, 1);
		Assert.Equal(new[] { 2, 1 }, new[] { Module1.GetArrayCount(a), Module1.GetArrayCount(b) });
		Module1.FreeArrayBuffer(a);
		Module1.FreeArrayBuffer(b);
		// Freeing the buffer zeroes the data pointer at offset 8 but leaves the count at offset 4.
		Assert.Equal(new[] { 0, 2, 0, 1 }, new[] { Native.Int(a, 8), Native.Int(a, 4), Native.Int(b, 8), Native.Int(b, 4) });
		Module1.ClearArray(Module1.InitArray(a, 4));
		Module1.ClearArray(Module1.InitArray(b, 4));
		Module1.Release(w);
		// InitArray with 4 followed by ClearArray, and Release on the word array, leave all three
		// header words at 0.
		Assert.Equal(new int[9], new[] { Native.Int(a, 0), Native.Int(a, 4), Native.Int(a, 8), Native.Int(b, 0), Native.Int(b, 4), Native.Int(b, 8), Native.Int(w, 0), Native.Int(w, 4), Native.Int(w, 8) });
		DBitVector* v = Module1.InitBitVector(Native.New<DBitVector>(), 40);
		Assert.True(Native.Int(v, 0) != 0 && Native.Int(v, 4) == 40);
		int e, m;
		int[] seen = new int[10];
		int[] bits = { 0, 1, 37, 40, -1 };
		for (int i = 0; i < 5; i++)
		{
			Module1.GetBitPosition(v, bits[i], &e, &m);
			seen[2 * i] = e;
			seen[2 * i + 1] = m;
		}
		// Each bit maps to a 32-bit element and a mask. For example, bit 37 gives element 37 / 32
		// = 1 and mask 1 << 5 = 32, while bit 40, one past the size, and -1 both give element 0
		// with mask 1.
		Assert.Equal(new[] { 0, 1, 0, 2, 1, 32, 0, 1, 0, 1 }, seen);
		Module1.FreeBitVector(v);
		// A second FreeBitVector on the already zeroed vector is allowed and leaves it zeroed.
		Module1.FreeBitVector(v);
		Assert.Equal(new[] { 0, 0 }, new[] { Native.Int(v, 0), Native.Int(v, 4) });
	}

	[Fact]
	public void StringAndFieldSets()
	{
		DFieldSet* f = Module1.InitFieldSet(Native.New<DFieldSet>());
		DStringSetProperty* p = (DStringSetProperty*)f;
		// AddField stores the name and then the number as text, so the set holds Name, 7, Size and
		// -12 at indexes 0 to 3, with names at even indexes.
		Module1.AddField(f, Native.Text("Name"), 7);
		Module1.AddField(f, Native.Text("Size"), -12);
		// FindFieldIndex matches names without regard to case and skips the number entries, so
		// looking up 7 fails.
		Assert.Equal(new[] { 2, -1 }, new[] { Module1.FindFieldIndex(f, Native.Text("sIZE")), Module1.FindFieldIndex(f, Native.Text("7")) });
		Assert.Equal(new[] { 0, -1 }, new[] { Module1.FindStringSetItem(p, Native.Text("NAME")), Module1.FindStringSetItem(p, Native.Text("-12")) });
		// Contains: exact, case-sensitive, any index
		Assert.Equal(new[] { 3, 2, -1, -1, -1 }, new[] { Module1.Contains(p, Native.Text("-12")), Module1.Contains(p, Native.Text("Size")), Module1.Contains(p, Native.Text("size")), Module1.Contains(p, Native.Text("Siz")), Module1.Contains(p, Native.Text("Sizes")) });
		DString* d = Native.New<DString>();
		// The first form of GetStringSetItem copies item 3 into a DString; the second form returns
		// the text pointer of item 1.
		Module1.GetStringSetItem(p, 3, d);
		Assert.Equal("7 -12", Native.Str(Module1.GetStringSetItem(p, 1)) + " " + Module1.AsString(d));
		Module1.Clear(f);
		Assert.Equal(new[] { 0, 0 }, new[] { Native.Int(f, 0), Native.Int(f, 8) });
		DStringProperty* s = Native.New<DStringProperty>();
		sbyte** source = (sbyte**)Module1.MemAlloc(4);
		// After SetValueSource, AssignString writes its new buffer pointer through source, so the
		// caller's pointer and the property's text at offset 12 are the same.
		Module1.SetValueSource(s, source);
		Module1.AssignString(s, Native.Text("abc"));
		Assert.True(*source == Module1.GetStringValue(s) && Native.Int(s, 12) == (int)*source);
		Module1.AssignTo(s, d);
		// The copy into d carries the text and its length, 3, at offset 4.
		Assert.Equal("abcabc3", Module1.AsString(s) + Module1.AsString(d) + Native.Int(d, 4));
		Assert.Equal(Native.Int(d, 8), Module1.GetStringLength(d));
		// Append widens each byte to a UTF-16 character, and the result keeps its text at offset
		// 12 and its length at offset 4.
		DWString* ws = Module1.Append(Module1.Append(Native.New<DWString>(), (sbyte)'h'), (sbyte)'i');
		Assert.Equal("hi2", new string((char*)Native.Int(ws, 12)) + Native.Int(ws, 4));
	}

	[Fact]
	public void TextAndNumberCopying()
	{
		sbyte* d = Native.Text("zzzzzz");
		// A size of 4 leaves room for three characters plus the terminator, and a null source
		// writes an empty string.
		Module1.SafeCopyString(d, Native.Text("abcdef"), 4);
		Assert.Equal("abc", Native.Str(d));
		Module1.SafeCopyString(d, null, 4);
		Assert.Equal("", Native.Str(d));
		NumImage* n = Native.New<NumImage>();
		// The 64-bit value keeps its sign and all thirteen digits.
		Assert.Equal("-1234567890123", Native.Str(Module1.FormatNumber(n, -1234567890123L)));
		// op_Assign/CopyFrom copy the 8-byte head and at most 1023 message bytes
		DFileException* src = (DFileException*)Module1.MemAlloc(1200);
		Native.SetInt(src, 0, 5);
		Native.SetInt(src, 4, 6);
		// The 1142 message bytes exceed the 1023-byte limit, so both copies must come back
		// truncated and terminated.
		for (int i = 8; i < 1150; i++)
		{
			((byte*)src)[i] = (byte)'x';
		}
		DFileException* x = Native.New<DFileException>(), y = Native.New<DFileException>();
		Assert.True(x == Module1.op_Assign(x, src));
		Module1.CopyFrom(y, src);
		Assert.Equal(new string('x', 1023) + "56", Native.Str((byte*)x + 8) + Native.Int(x, 0) + Native.Int(x, 4));
		Assert.Equal(new string('x', 1023) + "56", Native.Str((byte*)y + 8) + Native.Int(y, 0) + Native.Int(y, 4));
	}
}
