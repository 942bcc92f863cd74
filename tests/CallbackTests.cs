/*
 * Feeds hand-built native message and error blocks through Module1's message and error callbacks
 * and checks what reaches the managed handlers. The test class implements both handler interfaces
 * itself. Each call it receives is appended to seen as a short string, so a test can compare the
 * whole ordered sequence, and veto decides what OnFound writes back into the result item. Block
 * allocates a native struct and writes offset and value pairs into it, and Send wraps such a block
 * as a dtsMessage for a given job.
 */
using System.Collections.Generic;
using evveVan.Engine;
using Xunit;

public unsafe class CallbackTests : IIndexStatusHandler, ISearchStatusHandler
{
	readonly List<string> seen = new List<string>();
	bool veto;

	/// <summary>
	/// Step, update type and percent go into one string, so each expected entry pins all three
	/// values for one message.
	/// </summary>
	void IIndexStatusHandler.OnProgressUpdate( IndexProgressInfo info ) => seen.Add($"{(int)info.Step} {(int)info.UpdateType} {info.PercentDone}");
	void ISearchStatusHandler.OnFound( SearchResultsItem item )
	{
		seen.Add($"{item.FileName} {item.Title} {item.TypeId}");
		item.VetoThisItem = veto;
	}
	void ISearchStatusHandler.OnSearchingFile( string fileName ) => seen.Add("file " + fileName);
	void ISearchStatusHandler.OnSearchingIndex( string indexPath ) => seen.Add("index " + indexPath);

	/// <summary>
	/// pairs alternates byte offset and value, so its length must be even.
	/// </summary>
	static byte* Block<T>( params int[] pairs ) where T : unmanaged
	{
		byte* p = (byte*)Native.New<T>();
		for (int i = 0; i < pairs.Length; i += 2)
		{
			Native.SetInt(p, pairs[i], pairs[i + 1]);
		}
		return p;
	}
	static int Text( string s ) => (int)Native.Text(s);
	static int Send( void* job, params int[] pairs ) => Module1.MessageHandlerCallback(job, (dtsMessage*)Block<dtsMessage>(pairs));

	// a search job with this as its handler; tagged or not
	byte* SearchJob( int tag )
	{
		byte* j = Block<NetSearchJob>(0, Module1.JobClassNetSearchJob, 4, tag);
		Module1.Init((SearchStatusHandlerRoot*)(j + 4064), this);
		Module1.Init((SearchResultsItemRoot*)(j + 4068));
		return j;
	}

	[Fact]
	public void IndexProgressReachesTheHandlerOnlyWhenSet()
	{
		byte* j = Block<CApiIndexJobForNet>(0, Module1.JobClassApiIndexJobForNet, 4, 1126240820);
		Module1.Init((IndexStatusHandlerRoot*)(j + 4740));
		IndexProgressInfo progress = new IndexProgressInfo();
		Module1.Init((IndexProgressInfoRoot*)(j + 4748), progress);
		// The index block supplies step 3 and percent 25, while the merge and verify blocks supply
		// only a percent, so steps 7 and 8 in the expected text come from the callback rather than
		// the block.
		int[] info = { (int)Block<dtsIndexProgressInfo>(4, 3, 8, 4, 12, 25), (int)Block<dtsMergeStatusInfo>(44, 50), (int)Block<dtsVerifyStatusInfo>(28, 75) };
		// Codes 4, 5 and 6 select the index, merge and verify block, whose pointer travels at
		// offset 28 of the message.
		for (int code = 4; code <= 6; code++)
		{
			Assert.Equal(1, Send(j, 0, code, 28, info[code - 4]));
		}
		// With an empty handler root the callback still returns 1, but it calls no handler and
		// leaves the shared progress object untouched.
		Assert.Empty(seen);
		Assert.Equal(0, progress.PercentDone);
		Module1.Free((IndexStatusHandlerRoot*)(j + 4740));
		Module1.Init((IndexStatusHandlerRoot*)(j + 4740), this);
		for (int code = 4; code <= 6; code++)
		{
			Assert.Equal(1, Send(j, 0, code, 28, info[code - 4]));
		}
		Assert.Equal(new[] { "3 4 25", "7 5 50", "8 6 75" }, seen);
		// Every message overwrites the one progress object, so only the last percent, 75, remains.
		Assert.Equal(75, progress.PercentDone);
	}

	[Fact]
	public void SearchCallbacksReachTheTaggedJob()
	{
		byte* j = SearchJob(1126240820);
		int item = (int)Block<dtsSearchResultsItem>(8, Text("a.pdf"), 12, Text("A"), 67, 227);
		// Code 1 reports a found item, and the values at offsets 8 and 12 end up in the job at
		// 3796 and 3800.
		int[] found = { 0, 1, 4, 10, 8, 20, 12, 3, 16, Text("a.pdf"), 28, item };
		Assert.Equal(1, Send(j, found));
		// The veto byte at 3768 stays 0 while veto is false.
		Assert.Equal(new[] { 10, 20, 0 }, new[] { Native.Int(j, 3796), Native.Int(j, 3800), j[3768] });
		veto = true;
		Assert.Equal(1, Send(j, found));
		Assert.Equal(1, j[3768]);
		Assert.Equal(1, Send(j, 0, 2, 4, 5, 8, 2, 16, Text("b.txt")));
		Assert.Equal(1, Send(j, 0, 3, 16, Text("c:\\ix")));
		// An unknown code returns 0 and adds nothing to seen.
		Assert.Equal(0, Send(j, 0, 1000));
		Assert.Equal(new[] { "a.pdf A Pdf", "a.pdf A Pdf", "file b.txt", "index c:\\ix" }, seen);
		int message = Text("bad index");
		Assert.Equal(1, Module1.ErrorHandlerCallback((dtsErrorInfo*)Block<dtsErrorInfo>(4, (int)j, 8, message, 16, Text("c:\\ix"), 28, 42)));
		dtsErrorInfo* info = (dtsErrorInfo*)(j + 8);
		Assert.Equal(new[] { 1, 1, 42 }, new[] { Module1.Failed(info), Module1.GetCount(info), Native.Int(j, 36) });
		// The error lands in the job's embedded error info at offset 8, and the message is
		// duplicated rather than sharing the caller's pointer.
		Assert.NotEqual(message, Native.Int(j, 16));
		DString* dest = Native.New<DString>();
		Module1.GetErrorText((DJobBase*)j, dest);
		// GetErrorText joins the message and the path with a newline, and the DString keeps its
		// text pointer at offset 12.
		Assert.Equal("bad index\nc:\\ix", Native.Str((void*)Native.Int(dest, 12)));
	}

	[Fact]
	public void CallbacksIgnoreForeignPointers()
	{
		// Tag 0 and a null job both make the callbacks return 0 without reaching a handler or
		// setting the job's error fields at 44 and 52.
		byte* j = SearchJob(0);
		Assert.Equal(0, Send(j, 0, 3, 16, Text("c:\\ix")));
		Assert.Equal(0, Send(null, 0, 3, 16, Text("c:\\ix")));
		Assert.Equal(0, Module1.ErrorHandlerCallback((dtsErrorInfo*)Block<dtsErrorInfo>(4, (int)j, 8, Text("bad"))));
		Assert.Equal(0, Module1.ErrorHandlerCallback(null));
		Assert.Empty(seen);
		Assert.Equal(new[] { 0, 0 }, new[] { Native.Int(j, 44), Native.Int(j, 52) });
	}
}
