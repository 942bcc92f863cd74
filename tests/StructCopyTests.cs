/*
 * Tests the versioned structure copy functions and related field helpers. Each copier runs from an
 * all-0xAB source, and the run of leading 0xAB bytes in the destination tells how many bytes it
 * copied. A size field, when there is one, is written into both records first and skipped in the
 * count. Other tests check text block copying, viewer names, filling file info from an input
 * stream reader, and how 64-bit sizes fit the 32-bit fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using evveVan.Engine;
using Xunit;

public unsafe class StructCopyTests
{
	delegate void Copier(byte* dest, byte* source);

	/// <summary>
	/// The byte counts expected from each two-argument Copy overload found by reflection, keyed by
	/// its first parameter's type name.
	/// </summary>
	static readonly Dictionary<string, int> CopyDefaults = new() { ["dtsExtractionOptions*"] = 52, ["dtsOutputInfo*"] = 132, ["dtsSearchReportJob*"] = 152, ["dtsCrashHandlerInfo*"] = 368, ["dtsIndexInfo*"] = 452, ["dtsSearchProgressInfo*"] = 56, ["dtsSearchResultsItem*"] = 190 };

	// copy, offset of its size field (-4: none), default size
	static List<(Copier Copy, int At, int Default)> Versioned()
	{
		var all = new List<(Copier Copy, int At, int Default)>
		{
			((d, s) => Module1.CopySized((dtsInputStream*)d, (dtsInputStream*)s, 60), 54, 60),
			((d, s) => Module1.CopyInputStream((dtsInputStream*)d, (dtsInputStream*)s), 54, 74),
			((d, s) => Module1.CopySized((dtsFileInfo*)d, (dtsFileInfo*)s, 1610), 1602, 1610),
			((d, s) => Module1.CopyFileInfo((dtsFileInfo*)d, (dtsFileInfo*)s), 1602, 1622),
			((d, s) => Module1.CopySized((dtsContainerItemInfo*)d, (dtsContainerItemInfo*)s, 2100), 1602, 2100),
			((d, s) => Module1.CopyContainerItemInfo((dtsContainerItemInfo*)d, (dtsContainerItemInfo*)s), 1602, 2162),
			((d, s) => Module1.CopySized((dtsDataSource*)d, (dtsDataSource*)s, 60), 0, 60),
			((d, s) => Module1.CopyDataSource((dtsDataSource*)d, (dtsDataSource*)s), 0, 48),
			((d, s) => Module1.CopyDataSourceFileInfo((dtsDataSourceFileInfo*)d, (dtsDataSourceFileInfo*)s), 0, 74),
			((d, s) => Module1.CopyFileInfo((dtsDataSourceFileInfo*)d, (dtsDataSourceFileInfo*)s, 60), 0, 60),
			((d, s) => Module1.CopyBookMark((dtsBookMark*)d, (dtsBookMark*)s), -4, 21),
			((d, s) => Module1.CopyRecognitionSignature((dtsRecognitionSignature*)d, (dtsRecognitionSignature*)s), -4, 14),
			((d, s) => Module1.CopyViewerInfo((dtsViewerInfo*)d, (dtsViewerInfo*)s), -4, 247),
			((d, s) => Module1.CopyEngineFunctions((dtsEngineFunctions*)d, (dtsEngineFunctions*)s), -4, 476),
			((d, s) => Module1.op_Assign((dtsFileMapEntry*)d, (dtsFileMapEntry*)s), -4, 32),
			((d, s) => Module1.Init((dtsFileMapEntry*)d, (dtsFileMapEntry*)s), -4, 32),
		};
		// Every static non-public Copy overload whose first parameter is a dts type is added as
		// well. A third argument of 100 is passed only when the overload takes one, and then 100
		// bytes are expected.
		foreach (MethodInfo m in typeof(Module1).GetMethods(BindingFlags.Static | BindingFlags.NonPublic))
		{
			ParameterInfo[] p = m.GetParameters();
			if (m.Name == "Copy" && p[0].ParameterType.Name.StartsWith("dts"))
			{
				all.Add(((d, s) => m.Invoke(null, new object[] { new IntPtr(d), new IntPtr(s), 100 }.Take(p.Length).ToArray()), 0, p.Length > 2 ? 100 : CopyDefaults[p[0].ParameterType.Name]));
			}
		}
		return all;
	}

	// leading bytes of an all-0xAB source that reach a zeroed dest
	static int Copied(Copier copy, int at, int destSize, int sourceSize)
	{
		// Both blocks are 2200 bytes, more than the largest default size of 2162.
		byte* d = (byte*)Module1.MemAlloc(2200), s = (byte*)Module1.MemAlloc(2200);
		for (int i = 0; i < 2200; i++)
		{
			s[i] = 0xAB;
		}
		if (at >= 0)
		{
			*(int*)(d + at) = destSize;
			*(int*)(s + at) = sourceSize;
		}
		copy(d, s);
		// The copy must leave the destination's own size field untouched.
		Assert.True(at < 0 || *(int*)(d + at) == destSize);
		int n = 0;
		// The unsigned compare skips the 4 size-field bytes, and with no size field n - at is
		// never below 4. For at 54, bytes 54 to 57 are counted whatever they hold.
		while (n < 2200 && (d[n] == 0xAB || (uint)(n - at) < 4u))
		{
			n++;
		}
		return n;
	}

	[Fact]
	public void VersionedStructureCopying()
	{
		var all = Versioned();
		// The list has 16 entries, so reflection has to contribute 17.
		Assert.Equal(33, all.Count);
		Assert.Equal(all.Select(c => c.Default), all.Select(c => Copied(c.Copy, c.At, 0, 0)));
		dtsFileMapEntry* e = Native.New<dtsFileMapEntry>(), f = Native.New<dtsFileMapEntry>();
		// A difference at offset 4 alone still compares equal, while one at offset 0 does not.
		Native.SetInt(e, 4, 9);
		Assert.Equal(1, Module1.EqualTo(e, f));
		Native.SetInt(e, 0, 9);
		Assert.Equal(0, Module1.EqualTo(e, f));
		dtsViewerInfo* v = Native.New<dtsViewerInfo>();
		Module1.SetViewerName(v, Native.Text(new string('n', 50)));
		Module1.SetViewerDescription(v, Native.Text("Text"));
		// The 50-character name is cut to 39 characters at offset 4, and the description sits at
		// offset 46.
		Assert.Equal(new string('n', 39) + "Text", Native.Str((byte*)v + 4) + Native.Str((byte*)v + 46));
		dtsTextBlock* tb = Native.New<dtsTextBlock>(), src = Native.New<dtsTextBlock>();
		int buffer = (int)Native.Text(".....");
		Native.SetInt(tb, 4, 4);
		Native.SetInt(tb, 8, buffer);
		Native.SetInt(src, 0, 6);
		Native.SetInt(src, 8, (int)Native.Text("abcdef"));
		Native.SetInt(src, 12, 5);
		Native.SetInt(src, 33, 8);
		// Dest offers 4 bytes at offset 4 for a 6-byte source, so only "abcd" is copied and the
		// fifth "." is kept. Dest's capacity and buffer pointer stay, while offsets 12 and 33 are
		// copied.
		Module1.CopyTextBlock(tb, src);
		Assert.Equal(new[] { 4, 4, buffer, 5, 8 }, new[] { Native.Int(tb, 0), Native.Int(tb, 4), Native.Int(tb, 8), Native.Int(tb, 12), Native.Int(tb, 33) });
		Assert.Equal("abcd.", Native.Str((sbyte*)buffer));
	}

	[Fact]
	public void CopiesTakeTheSmallerDeclaredSizeAndDestKeepsItsOwn()
	{
		var all = Versioned().Where(c => c.At >= 0);
		// For CopyInputStream, with a default of 74: a dest size of 40 copies 40, a source size of
		// 30 copies 30, and a source size of 82 copies 74.
		Assert.Equal(all.Select(c => "40 30 " + c.Default), all.Select(c => Copied(c.Copy, c.At, 40, 0) + " " + Copied(c.Copy, c.At, 0, 30) + " " + Copied(c.Copy, c.At, 0, c.Default + 8)));
	}

	[Fact]
	public void InputStreamsAndFileInfo()
	{
		dtsInputStream* st = Native.New<dtsInputStream>();
		dtsInputStreamReader* r = Native.New<dtsInputStreamReader>();
		dtsFileInfo* fi = Native.New<dtsFileInfo>();
		Native.SetInt(st, 0, (int)Native.Text("a.txt"));
		for (int i = 0; i < 14; i++)
		{
			((byte*)st)[12 + i] = (byte)(i + 1);
		}
		Native.SetInt(st, 54, 94);
		Native.SetInt(r, 58, 94);
		Native.SetInt(r, 146, 9);
		Module1.SetInputStreamSize(st, 3000);
		Assert.Equal(1, Module1.IsInputStreamAvailable(st));
		Module1.InitInputStreamReader(r, st);
		Assert.True(Module1.GetInputStream(r) == (byte*)r + 4);
		// The reader holds its stream copy at offset 4. The dates are read from stream offsets 12
		// and 19, which hold the bytes 1 and 8.
		Assert.Equal(new[] { 0L, 3000, 3000, 1, 8 }, new[] { Module1.GetReadPosition(r), Module1.GetStreamSize(r), Module1.GetStreamSize32(r), *(byte*)Module1.GetModifiedDate(r), *(byte*)Module1.GetCreatedDate(r) });
		Module1.FillFileInfo(r, fi);
		Assert.Equal("a.txt a.txt a.txt", Native.Str(Module1.GetStreamFilename(r)) + " " + Native.Str(fi) + " " + Native.Str((byte*)fi + 512));
		// The 14 date bytes land at file info offsets 1028 to 1041, and the size appears in both
		// the 32-bit and the 64-bit field.
		Assert.Equal(new[] { 1L, 14, 3000, 3000 }, new[] { ((byte*)fi)[1028], ((byte*)fi)[1041], Native.Int(fi, 1024), *(long*)((byte*)fi + 1606) });
		// A name at reader offset 46 replaces the filename in the file info's second string.
		Native.SetInt(r, 46, (int)Native.Text("Shown"));
		Module1.FillFileInfo(r, fi);
		Assert.Equal("Shown", Native.Str((byte*)fi + 512));
		Module1.SetFileType(fi, 227, null);
		// For type 227 the name stays "PDF" even when another is given, while type 226 takes the
		// name passed in.
		Module1.SetFileType(fi, 227, Native.Text("Other"));
		Assert.Equal("227 PDF", *(ushort*)((byte*)fi + 1554) + " " + Native.Str((byte*)fi + 1558));
		Module1.SetFileType(fi, 226, Native.Text("Web"));
		Assert.Equal("226 Web", *(ushort*)((byte*)fi + 1554) + " " + Native.Str((byte*)fi + 1558));
		DFileConvertJob* job = Native.New<DFileConvertJob>();
		Native.SetInt(job, 732, 227);
		Assert.Equal(TypeId.Pdf, Module1.GetTypeId(job));
	}

	[Fact]
	public void SizesAboveIntMaxLeaveThe32BitFieldZero()
	{
		foreach (long size in new[] { 2147483647L, 2147483648L })
		{
			// int.MaxValue still fits in the 32-bit fields, while one more leaves them 0 as the
			// 64-bit fields carry the size.
			int small = size > int.MaxValue ? 0 : (int)size;
			dtsInputStream* st = Native.New<dtsInputStream>();
			dtsInputStreamReader* r = Native.New<dtsInputStreamReader>();
			dtsFileInfo* fi = Native.New<dtsFileInfo>();
			dtsContainerItemInfo* item = Native.New<dtsContainerItemInfo>(), copy = Native.New<dtsContainerItemInfo>();
			Native.SetInt(st, 54, 94);
			Native.SetInt(r, 58, 94);
			// Both container records declare the full 2162 bytes, so they have the 64-bit length
			// field.
			Native.SetInt(item, 1602, 2162);
			Native.SetInt(copy, 1602, 2162);
			Module1.SetInputStreamSize(st, size);
			Module1.InitInputStreamReader(r, st);
			Module1.FillFileInfo(r, fi);
			Module1.SetFileLength(item, size);
			Module1.CopyContainerItemInfo(copy, item);
			Assert.Equal(new[] { small, small, small, small }, new[] { Native.Int(st, 8), Native.Int(fi, 1024), Native.Int(item, 2134), Native.Int(copy, 2134) });
			Assert.Equal(new[] { size, size, size, size, size }, new[] { *(long*)((byte*)st + 86), *(long*)((byte*)fi + 1606), Module1.GetStreamSize(r), Module1.GetFileLength(item), Module1.GetFileLength(copy) });
		}
		// an older record (size below 2162) has only the 32-bit length
		dtsContainerItemInfo* old = Native.New<dtsContainerItemInfo>(), dest = Native.New<dtsContainerItemInfo>();
		Native.SetInt(old, 1602, 2000);
		Native.SetInt(dest, 1602, 2162);
		Module1.SetFileLength(old, 2147483648L);
		Assert.Equal(new[] { 0, 0, 0 }, new[] { Native.Int(old, 2134), Native.Int(old, 2154), (int)Module1.GetFileLength(old) });
		Module1.SetFileLength(old, 77);
		// The 5 at offset 2154 is past a 2000-byte record, so the length still reads 77, and the
		// copy writes 77 into dest's 64-bit field.
		Native.SetInt(old, 2154, 5);
		Module1.CopyContainerItemInfo(dest, old);
		Assert.Equal(new[] { 77L, 77, 77 }, new[] { Module1.GetFileLength(old), Module1.GetFileLength(dest), *(long*)((byte*)dest + 2154) });
	}
}
