/*
 * Runs the engine bindings once, from start to end. It prints the server version, builds a
 * two-index filter and round-trips it through a temporary file, then fills two result sets and
 * unions them. It URL-encodes one item and decodes it into a third set, then hands a hand-built
 * found-item message to a search job. All native blocks come from Module1.MemAlloc, whose
 * addresses fit the 32-bit ints the layouts store.
 */
using System;
using System.IO;
using System.Text;
using evveVan.Engine;

// A caller's part: filters, results, a URL-encoded item and a found-item message, each step
// printing what the library returned. Native objects come from Module1.MemAlloc, as the library
// keeps their addresses in 32-bit ints.
internal static unsafe class Program
{
	class PrintingHandler : ISearchStatusHandler
	{
		public void OnFound( SearchResultsItem item )
		{
			Console.WriteLine("OnFound: " + item.FileName + " (" + item.Title + ", " + item.TypeId + ")");
		}

		public void OnSearchingFile( string fileName )
		{
		}

		public void OnSearchingIndex( string indexPath )
		{
		}
	}

	/// <summary>
	/// Copies s as UTF-8 into a block one byte longer than the encoding; the closing NUL is not
	/// written because MemAlloc returns zeroed memory, so "abc" fills 3 bytes of a 16-byte block
	/// whose fourth byte is already 0.
	/// </summary>
	static sbyte* Text( string s )
	{
		byte[] bytes = Encoding.UTF8.GetBytes(s);
		byte* p = (byte*)Module1.MemAlloc((uint)bytes.Length + 1u);
		for (int i = 0; i < bytes.Length; i++)
		{
			p[i] = bytes[i];
		}
		return (sbyte*)p;
	}

	/// <summary>
	/// Allocates the full 44 bytes of dtsSearchResults and stores a fresh dtsSR_Alloc handle as a
	/// 32-bit int at +4 and 1 at +8.
	/// </summary>
	static dtsSearchResults* NewResults()
	{
		dtsSearchResults* results = (dtsSearchResults*)Module1.MemAlloc(44u);
		*(int*)((byte*)results + 4) = Module1.dtsSR_Alloc();
		*(int*)((byte*)results + 8) = 1;
		return results;
	}

	static void Main( string[] args )
	{
		using (Server server = new Server())
		{
			Console.WriteLine("Server version: " + server.MajorVersion + "." + server.MinorVersion + "." + server.Build);
		}

		string[] indexes = { "/data/index/letters", "/data/index/reports" };
		dtsSearchFilter* filter = (dtsSearchFilter*)Module1.MemAlloc(4u);
		for (int i = 0; i < indexes.Length; i++)
		{
			Console.WriteLine("AddIndexToFilter " + indexes[i] + ": " + Module1.AddIndexToFilter(filter, Text(indexes[i])));
		}
		Module1.SelectItems(filter, 0, 3u, 5u, 1);
		Module1.SelectItems(filter, 1, 10u, 11u, 1);
		// The filter is written to the temp folder, read into a second zeroed filter so EqualTo
		// compares two separate blocks, and the file is deleted afterwards.
		string fileName = Path.Combine(Path.GetTempPath(), "example-filter.txt");
		Console.WriteLine("Write filter: " + Module1.Write(filter, Text(fileName)));
		dtsSearchFilter* readBack = (dtsSearchFilter*)Module1.MemAlloc(4u);
		Console.WriteLine("Read filter: " + Module1.Read(readBack, Text(fileName)));
		Console.WriteLine("Filter read back has " + Module1.GetIndexCount(readBack) + " indexes, equal: " + Module1.EqualTo(filter, readBack));
		File.Delete(fileName);

		dtsSearchResults* first = NewResults();
		// The count 3 is the only length the call receives for this 12-byte array; the second
		// set's calls pass 2 with the 8-byte array, then 0 with null.
		int* ids = (int*)Module1.MemAlloc(12u);
		ids[0] = 3;
		ids[1] = 4;
		ids[2] = 5;
		Module1.AddItems(first, Text(indexes[0]), 3, ids);
		dtsSearchResults* second = NewResults();
		int* hits = (int*)Module1.MemAlloc(8u);
		hits[0] = 120;
		hits[1] = 480;
		Module1.AddItem(second, Text(indexes[1]), 10, 2, hits);
		Module1.AddItem(second, Text(indexes[0]), 4, 0, null);
		Console.WriteLine("First: " + Module1.GetDocCount(first) + " documents; second: " + Module1.GetDocCount(second) + " documents, " + Module1.GetHitCount(second) + " hits");
		Module1.UnionWith(first, second);
		Console.WriteLine("Union: " + Module1.GetDocCount(first) + " documents, " + Module1.GetHitCount(first) + " hits");

		sbyte* url = (sbyte*)Module1.MemAlloc(1024u);
		Console.WriteLine("UrlEncodeItem: " + Module1.UrlEncodeItem(second, 0, url, 1024) + " bytes: " + Module1.AsString(url));
		dtsSearchResults* decoded = NewResults();
		Console.WriteLine("UrlDecodeItem: " + Module1.UrlDecodeItem(decoded, url) + ", " + Module1.GetDocCount(decoded) + " document, " + Module1.GetHitCount(decoded) + " hits");

		// The block is NetSearchJob's full 4072 bytes; +0 holds the class code HandleMessage reads
		// to send the message to OnMessage, and the two roots take the last two 4-byte slots,
		// +4064 and +4068.
		NetSearchJob* job = (NetSearchJob*)Module1.MemAlloc(4072u);
		*(int*)job = Module1.JobClassNetSearchJob;
		*(int*)((byte*)job + 4) = 1126240820;
		Module1.Init((SearchStatusHandlerRoot*)((byte*)job + 4064), new PrintingHandler());
		Module1.Init((SearchResultsItemRoot*)((byte*)job + 4068));
		dtsSearchResultsItem* item = (dtsSearchResultsItem*)Module1.MemAlloc(200u);
		*(int*)((byte*)item + 8) = (int)Text("/data/docs/summary.pdf");
		*(int*)((byte*)item + 12) = (int)Text("Quarterly summary");
		*(int*)((byte*)item + 67) = (int)TypeId.Pdf;
		// Laid out as dtsMessage: +0 dtsnSearchFound, +4 and +8 the first two ints OnMessage
		// passes to OnFound, +28 the item; the texts at +16 to +24 stay null from the zeroed
		// block.
		dtsMessage* message = (dtsMessage*)Module1.MemAlloc(32u);
		*(int*)message = Module1.dtsnSearchFound;
		*(int*)((byte*)message + 4) = 1;
		*(int*)((byte*)message + 8) = 2;
		*(int*)((byte*)message + 28) = (int)item;
		Console.WriteLine("MessageHandlerCallback: " + Module1.MessageHandlerCallback(job, message));
		Module1.Free((SearchStatusHandlerRoot*)((byte*)job + 4064));
		Module1.Free((SearchResultsItemRoot*)((byte*)job + 4068));
	}
}
