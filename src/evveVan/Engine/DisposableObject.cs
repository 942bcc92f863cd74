using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace evveVan.Engine
{
	public class DisposableObject : IDisposable
	{
		// default (C#) constructor
		public DisposableObject()
		{
			m_bDisposedManaged = false;
			m_bDisposedUnmanaged = false;
		}

		~DisposableObject()
		{
			Dispose(false);
		}

		// dispose of the object
		public void Dispose()
		{
			Dispose(true);
			// The cleanup has already run, so the runtime does not need to finalize this object.
			GC.SuppressFinalize(this);
		}

		private bool m_bDisposedManaged;
		private bool m_bDisposedUnmanaged;

		// disposes of unmanaged and managed items
		private void dispose_items()
		{
			if ( !m_bDisposedManaged )
			{
				// dispose of managed items
				m_bDisposedManaged = true;
				// The flag is set before the override runs, so an override that throws or calls
				// Dispose again is never run a second time.
				DisposeManagedItems();
			}

			// Managed items are always released before unmanaged ones.
			if ( !m_bDisposedUnmanaged )
			{
				// dispose of unmanaged items
				m_bDisposedUnmanaged = true;
				DisposeUnmanagedItems();
			}
		}

		// disposes of unmanaged items
		private void finalize_items()
		{
			// dispose of unmanaged items
			if ( !m_bDisposedUnmanaged )
			{
				// Dispose(false) reaches here and releases only unmanaged items.
				m_bDisposedUnmanaged = true;
				DisposeUnmanagedItems();
			}
		}

		// a method that should be overridden by any class
		// with managed items that need to be disposed of
		protected virtual void DisposeManagedItems()
		{
		}

		// a method that should be overridden by any class
		// with unmanaged items that need to be disposed of 
		protected virtual void DisposeUnmanagedItems()
		{
		}

		// not virtual, not protected, nothing wasteful in here.
		private void CallDisposeManagedItems()
		{
			if ( !m_bDisposedManaged )
			{
				m_bDisposedManaged = true;
				DisposeManagedItems();
			}
		}

		// not virtual, not protected, nothing wasteful in here.
		private void CallDisposeUnmanagedItems()
		{
			if ( !m_bDisposedUnmanaged )
			{
				m_bDisposedUnmanaged = true;
				DisposeUnmanagedItems();
			}
		}

		// dispose or finalize
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose( [MarshalAs(UnmanagedType.U1)] bool bDisposing )
		{
			// if bDisposing is true, this means the Dispose()
			// function was called. The application has called
			// Dispose() to clean up unmanaged items. So in
			// addition to managed items, we must dispose of
			// unmanaged items.
			if ( bDisposing )
			{
				dispose_items();
				return;
			}

			// if bDisposing is false, this means this function
			// was called by the finalizer.
			// Only the unmanaged items are released here.
			finalize_items();
		}
	}
}
