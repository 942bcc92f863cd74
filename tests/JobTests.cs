/*
 * Drives the job classes' setters and copy routines on zeroed native objects and checks each
 * result at its byte offset. I, S and T read a 32-bit int, a 16-bit short and the text an int
 * points at, and Set writes offset and value pairs. Several setters store one value twice, either
 * as a 32-bit field plus a 16-bit copy or as output info in two places. The tests check that both
 * copies move together and what each keeps when a value does not fit.
 */
using evveVan.Engine;
using Xunit;
using IJ = InternalApiIndexJob;

public unsafe class JobTests
{
	static int I( void* p, int o ) => Native.Int(p, o);
	static short S( void* p, int o ) => *(short*)((byte*)p + o);
	static string T( void* p, int o ) => Native.Str((void*)I(p, o));
	static void Set( void* p, params int[] pairs )
	{
		for (int i = 0; i < pairs.Length; i += 2)
		{
			Native.SetInt(p, pairs[i], pairs[i + 1]);
		}
	}

	[Fact]
	public void IndexJobStatusCopiesAcrossThreads()
	{
		IJ.CJobStatus* src = Native.New<IJ.CJobStatus>(), dst = Native.New<IJ.CJobStatus>();
		byte* d = (byte*)dst;
		// Offsets 16, 24, 428 and 560 hold text pointers, and the ints at 684, 688 and 692 are set
		// to 1 along with the plain values.
		Set(src, 12, 40, 16, (int)Native.Text("c:\\ix"), 24, (int)Native.Text("a.doc"), 428, (int)Native.Text("m"), 464, 50, 560, (int)Native.Text("v"), 580, 60, 684, 1, 688, 1, 692, 1, 696, 3, 700, 9);
		Module1.CopyStateFrom(dst, src, 1);
		Assert.Equal(new[] { 40, 50, 60, 3, 9 }, new[] { I(d, 12), I(d, 464), I(d, 580), I(d, 696), I(d, 700) });
		// The copy does not share the source's text: each pointer is redirected to a buffer inside
		// the destination, at 144, 282, 468 and 584 bytes in.
		Assert.Equal(new[] { (int)d + 144, (int)d + 282, (int)d + 468, (int)d + 584 }, new[] { I(d, 16), I(d, 24), I(d, 428), I(d, 560) });
		Assert.Equal("c:\\ix a.doc m v", T(d, 16) + " " + T(d, 24) + " " + T(d, 428) + " " + T(d, 560));
		*(sbyte*)I(src, 16) = (sbyte)'x';
		Set(src, 12, 41);
		// With a last argument of 1, a second copy into an already filled status changes nothing;
		// with 0 it copies again and picks up both the new int and the edited text.
		Module1.CopyStateFrom(dst, src, 1);
		Assert.Equal(40, I(d, 12));
		Assert.Equal("c:\\ix", T(d, 16));
		Module1.CopyStateFrom(dst, src, 0);
		Assert.Equal(41, I(d, 12));
		Assert.Equal("x:\\ix", T(d, 16));
		Module1.ClearContents(dst);
		// ClearContents zeroes all 704 bytes, and after that a copy with 1 is taken again.
		for (int i = 0; i < 704; i++)
		{
			Assert.Equal(0, d[i]);
		}
		Module1.CopyStateFrom(dst, src, 1);
		Assert.Equal(41, I(d, 12));
		Set(src, 20, 5, 140, 8);
		// cij returns the int at offset 20 while offset 4 is 0, and the int at offset 140 once
		// offset 4 is set.
		Assert.Equal(5, Module1.cij((dtsIndexProgressInfo*)src));
		Set(src, 4, 7);
		Assert.Equal(8, Module1.cij((dtsIndexProgressInfo*)src));
	}

	[Fact]
	public void SearchJobSettingsReachTheirFields()
	{
		DSearchJob* j = Native.New<DSearchJob>();
		Module1.SetStemming(j, 1);
		Module1.SetPhonic(j, 1);
		Module1.SetNaturalLanguage(j, 1);
		Module1.SetSynonyms(j, 1, 1, 1, 0);
		Module1.SetFuzziness(j, 3);
		// The options combine into the 32-bit flags at 3682 and a 16-bit copy at 3674, while
		// fuzziness goes to its own field at 3676.
		Assert.Equal(new[] { 127, 127, 3 }, new[] { I(j, 3682), S(j, 3674), S(j, 3676) });
		Module1.SetSynonyms(j, 0, 1, 0, 1);
		Module1.SetFuzziness(j, 0);
		Module1.SetStemming(j, 0);
		Module1.SetSearchFlag(j, 0x20000, 1);
		// Turning options off and adding 0x20000 leaves 204 in the 16-bit copy, which holds only
		// the low 16 bits.
		Assert.Equal(new[] { 0x20000 | 204, 204, 0 }, new[] { I(j, 3682), S(j, 3674), S(j, 3676) });
		Module1.ClearSearchFlags(j);
		Assert.Equal(new[] { 0, 0 }, new[] { I(j, 3682), S(j, 3674) });
		Module1.cjn(j, 11);
		Module1.SetIndexCache(j, (void*)12);
		Module1.SetFilterHandle(j, (void*)13);
		Module1.ckz(j, 14);
		Module1.cla(j, 15);
		Module1.clb(j, 16);
		Module1.VetoItem(j);
		// Each of these setters writes a single field, and VetoItem sets the byte at 3768.
		Assert.Equal(new[] { 11, 12, 13, 14, 15, 16, 1 }, new[] { I(j, 3732), I(j, 3718), I(j, 3686), I(j, 3756), I(j, 3678), S(j, 3672), ((byte*)j)[3768] });
		Assert.Equal((int)j + 476, (int)Module1.GetSearchJob(j));
		Set(j, 3744, 77, 3748, 1, 3760, 88, 3764, 1);
		// Each detach returns the stored pointer and zeroes both that pointer and the word that
		// follows it.
		Assert.Equal(77, (int)Module1.DetachSearchResults(j));
		Assert.Equal(88, (int)Module1.DetachSearchFilter(j));
		Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { I(j, 3744), I(j, 3748), I(j, 3760), I(j, 3764) });
		Set(j, 3744, 78, 3748, 1);
		Assert.Equal(78, (int)Module1.TakeSearchResults(j));
		Assert.Equal(new[] { 0, 0 }, new[] { I(j, 3744), I(j, 3748) });
		Module1.SetMaxFilesToRetrieve(j, 500);
		Assert.Equal(new[] { 500, 500, 500 }, new[] { S(j, 3670), I(j, 3694), Module1.GetMaxFilesToRetrieve(j) });
	}

	[Fact]
	public void SearchJobSixteenBitCopiesKeepTheirRules()
	{
		DSearchJob* j = Native.New<DSearchJob>();
		// 0x18421 does not fit in 16 bits, so the 32-bit field keeps the full value while the
		// 16-bit copy keeps 0x8421, which is negative as a short.
		Module1.SetSearchFlags(j, 0x18421);
		Assert.Equal(0x18421, I(j, 3682));
		Assert.Equal(unchecked((short)0x8421), S(j, 3674));
		Module1.SetMaxFilesToRetrieve(j, 32767);
		Assert.Equal(new[] { 32767, 32767 }, new[] { S(j, 3670), Module1.GetMaxFilesToRetrieve(j) });
		// 32768 is past the 16-bit range, so the 16-bit field gets 0 while the 32-bit field at
		// 3694 and the getter both give 32768. A negative count gives 0 everywhere.
		Module1.SetMaxFilesToRetrieve(j, 32768);
		Assert.Equal(new[] { 0, 32768, 32768 }, new[] { S(j, 3670), I(j, 3694), Module1.GetMaxFilesToRetrieve(j) });
		Module1.SetMaxFilesToRetrieve(j, -4);
		Assert.Equal(new[] { 0, 0, 0 }, new[] { S(j, 3670), I(j, 3694), Module1.GetMaxFilesToRetrieve(j) });
		*(short*)((byte*)j + 3670) = 300;
		// While the 32-bit field is 0, the getter reads 300 from the 16-bit field.
		Assert.Equal(300, Module1.GetMaxFilesToRetrieve(j));
	}

	[Fact]
	public void IndexMergeAndListJobSettingsReachTheirFields()
	{
		DIndexJob* j = Native.New<DIndexJob>();
		Module1.cia(j, 7);
		Module1.cib(j, 7);
		Module1.SetExtraFlag(j, 7);
		Module1.SetRemoveSentenceBreaks(j, 7);
		Module1.SetRemovePunctuation(j, 7);
		Module1.SetKeepCommonWordsColumn(j, 7);
		Module1.SetFavorLongUSPatents(j, 7);
		Module1.SetIndexFoldedFields(j, 7);
		// Each of the eight setters stores 1 for any nonzero input, in 16-bit fields from 1146 to
		// 1160.
		for (int o = 1146; o <= 1160; o += 2)
		{
			Assert.Equal(1, S(j, o));
		}
		Module1.cia(j, 0);
		Module1.cic(j, 5);
		Module1.SetAccentsMatter(j, 6);
		// cia writes the field at 1148 and stores 0 as 0, while cic and SetAccentsMatter store
		// their values unchanged in 32-bit fields.
		Assert.Equal(new[] { 0, 5, 6 }, new[] { S(j, 1148), I(j, 3260), I(j, 3272) });
		DIndexMergeJob* m = Native.New<DIndexMergeJob>();
		Module1.SetTarget(m, 2, 1);
		Module1.SetWordCache(m, 3);
		DListIndexJob* l = Native.New<DListIndexJob>();
		Module1.cim(l, 4);
		Module1.cin(l, 5);
		Assert.Equal(new[] { 2, 1, 3, 4, 5 }, new[] { I(m, 212), I(m, 220), I(m, 228), I(l, 288), I(l, 292) });
	}

	[Fact]
	public void OutputAndReportJobsFillTheirOutputInfo()
	{
		DSearchReportJob* r = Native.New<DSearchReportJob>();
		DOutputBase* o = (DOutputBase*)r;
		Module1.SetOutputToString(o, 1000);
		// The output mode and size go to both 500/504 and 372/376.
		Assert.Equal(new[] { 1, 1000, 1, 1000 }, new[] { I(r, 500), I(r, 504), I(r, 372), I(r, 376) });
		Module1.SetOutputToFile(o);
		Module1.SetOutputFormat(o, 3);
		// Switching to file output changes the mode to 2 in both places and keeps the size of
		// 1000.
		Assert.Equal(new[] { 2, 2, 1000, 3 }, new[] { I(r, 500), I(r, 372), I(r, 376), I(r, 392) });
		Set(r, 372, 0, 4, 1126240820);
		// PrepareReport restores the mode at 372 from the copy at 500 and points 708 at the output
		// block at 368.
		Module1.PrepareReport(r);
		Assert.Equal(new[] { 2, (int)r + 368 }, new[] { I(r, 372), I(r, 708) });
		Assert.True(Module1.OutputFromPointer(r) == o);
		// An object without the tag at offset 4 gives null.
		Assert.True(Module1.OutputFromPointer(Native.New<DOutputBase>()) == null);
		Module1.SetFlags(r, 6);
		Module1.cln(r, 7);
		Module1.clo(r, 8);
		Assert.Equal(new[] { 6, 7, 8 }, new[] { Module1.GetFlags(r), I(r, 748), I(r, 744) });
		// MakeReport runs on empty results, and the test asserts nothing beyond the call
		// returning.
		Module1.MakeReport(Native.Results<dtsSearchResults>(), (dtsSearchReportJob*)((byte*)r + 600));
		Set(r, 380, (int)Native.Text("report"), 16, (int)Native.Text("err"), 20, (int)Native.Text("more"));
		Module1.Destroy(o);
		// Destroy zeroes the report text pointer at 380 and the two texts at 16 and 20.
		Assert.Equal(new[] { 0, 0, 0 }, new[] { I(r, 380), I(r, 16), I(r, 20) });
	}

	[Fact]
	public void ReportContextModesExcludeEachOther()
	{
		DSearchReportJob* r = Native.New<DSearchReportJob>();
		Module1.SetIncludeAll(r);
		Module1.SetWordsOfContext(r, 3, 1);
		// SetIncludeAll contributes 4 and 16, words of context adds 2, and its word count goes to
		// 716.
		Assert.Equal(new[] { 4 | 2 | 16, 3 }, new[] { Module1.GetFlags(r), I(r, 716) });
		Module1.SetParagraphsOfContext(r, 2);
		Assert.Equal(new[] { 4 | 1, 2 }, new[] { Module1.GetFlags(r) & 15, I(r, 716) });
		Module1.SetWholeFile(r);
		int a = Module1.GetFlags(r) & 15;
		Module1.SetWordsOfContext(r, 1, 0);
		int b = Module1.GetFlags(r) & 15;
		Module1.SetWholeFile(r);
		int c = Module1.GetFlags(r) & 15;
		Module1.SetParagraphsOfContext(r, 1);
		int d = Module1.GetFlags(r) & 15;
		Module1.SetWordsOfContext(r, 1, 0);
		// Each context mode replaces the others while 4 stays set: whole file shows as 8, words as
		// 2 and paragraphs as 1, which gives 12, 6, 12, 5 and 6.
		Assert.Equal(new[] { 12, 6, 12, 5, 6 }, new[] { a, b, c, d, Module1.GetFlags(r) & 15 });
	}

	[Fact]
	public void FileConvertJobTakesOptionsAndDocument()
	{
		DFileConvertJob* j = Native.New<DFileConvertJob>();
		DExtractionOptions* x = Native.New<DExtractionOptions>(), y = Native.New<DExtractionOptions>();
		Set(x, 240, 52, 248, 9, 288, 10);
		Module1.SetFlags(x, 5);
		Module1.Init(j, x);
		// Init copies the flags and the option values at 248 and 288 into the job and points 744
		// at the job's own copy at 1000.
		Assert.Equal(new[] { 5, 9, 10, (int)j + 1000 }, new[] { I(j, 1004), I(j, 1008), I(j, 1048), I(j, 744) });
		Module1.Copy(y, x);
		Assert.Equal(new[] { 5, 10 }, new[] { I(Module1.AsOptStruct(y), 4), I(y, 288) });
		Module1.SetConvertOption(j, 4);
		Module1.set_type(j, 2);
		Module1.set_docId(j, 33);
		Assert.Equal(new[] { 4, 2, 33 }, new[] { I(j, 712), Module1.GetCompareMethod(j), Module1.GetDocNumber(j) });
		Set(j, 732, 227);
		// The type id stored at 732 comes back as TypeId.Pdf.
		Assert.Equal(TypeId.Pdf, Module1.GetTypeId(j));
	}

	[Fact]
	public void PathConversionRequestsCarryModeAndSite()
	{
		DConvertPathRequest* r = Native.New<DConvertPathRequest>();
		Module1.MakeLocal(r, 5, false);
		Assert.Equal(new[] { 2, 5 }, new[] { I(r, 4), I(r, 8) });
		Module1.MakeLocal(r, 6, true);
		// Passing true adds 64 to the mode, so local gives 2 or 66 and virtual gives 1 or 65, with
		// the site stored at offset 8.
		Assert.Equal(new[] { 66, 6 }, new[] { I(r, 4), I(r, 8) });
		Module1.MakeVirtual(r, 7, false);
		Assert.Equal(new[] { 1, 7 }, new[] { I(r, 4), I(r, 8) });
		Module1.MakeVirtual(r, 8, true);
		Assert.Equal(65, I(r, 4));
		Module1.MakeUnc(r);
		// MakeUnc changes only the mode, to 8, and keeps the site from the previous call.
		Assert.Equal(new[] { 8, 8 }, new[] { I(r, 4), I(r, 8) });
		Module1.RefreshMappings(r);
		Assert.Equal(48, I(r, 4));
	}
}
