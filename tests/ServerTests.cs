/*
 * Tests that a Server reports the engine version constants and that the server delete counter
 * grows by one for an explicit Dispose, even when Dispose is called twice, and not at all for an
 * undisposed server that is collected.
 */
using System;
using evveVan.Engine;
using Xunit;

public class ServerTests
{
	[Fact]
	public void ServerReportsEngineVersionAndCountsOnlyDisposedReleases()
	{
		// The count is compared with its value at the start, so earlier deletions do not affect
		// the test.
		int before = ApiObjectCounter.GetDeleteCount(ApiObjectCounter.ApiObjectType.otServer);
		Server server = new Server();
		Assert.Equal(new[] { Module1.EngineMajorVersion, Module1.EngineMinorVersion, Module1.EngineBuild }, new[] { server.MajorVersion, server.MinorVersion, server.Build });
		server.Dispose();
		server.Dispose();
		Assert.Equal(before + 1, ApiObjectCounter.GetDeleteCount(ApiObjectCounter.ApiObjectType.otServer));
		// The helper leaves no local reference behind, so the collection and finalizer wait can
		// reclaim that server.
		MakeGarbageServer();
		GC.Collect();
		GC.WaitForPendingFinalizers();
		Assert.Equal(before + 1, ApiObjectCounter.GetDeleteCount(ApiObjectCounter.ApiObjectType.otServer));
	}

	static void MakeGarbageServer()
	{
		new Server();
	}
}
