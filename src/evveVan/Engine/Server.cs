/*
 * Reads the engine's major, minor and build numbers once, through a native call in the
 * constructor, and exposes them as read-only properties. Explicit disposal reports the object's
 * deletion to ApiObjectCounter.
 */
using System;
using System.Runtime.InteropServices;

namespace evveVan.Engine
{
	public class Server : IDisposable
	{
		// reads the engine's version
		public unsafe Server()
		{
			int major, minor, build;
			// Passes the addresses of stack locals, which is why the constructor is unsafe.
			Module1.dtssGetVersion(&major, &minor, &build);
			m_majorVersion = major;
			m_minorVersion = minor;
			m_build = build;
		}

		~Server()
		{
			Dispose(false);
		}

		private void dispose_server()
		{
			ApiObjectCounter.OnDelete(ApiObjectCounter.ApiObjectType.otServer);
		}

		public int MajorVersion
		{
			get
			{
				return m_majorVersion;
			}
		}

		public int MinorVersion
		{
			get
			{
				return m_minorVersion;
			}
		}

		public int Build
		{
			get
			{
				return m_build;
			}
		}

		protected virtual void Dispose( [MarshalAs(UnmanagedType.U1)] bool bDisposing )
		{
			// Only the first Dispose(true) records the release; Dispose(false) leaves the counter unchanged.
			if ( bDisposing && !m_bDisposed )
			{
				// Set before the counter call, so repeated Dispose() calls report only once.
				m_bDisposed = true;
				dispose_server();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}


		int m_majorVersion;
		int m_minorVersion;
		int m_build;
		bool m_bDisposed;
	}
}
