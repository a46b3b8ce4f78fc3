/*
 * Lazily creates a listener only when null, and disposes one by resetting it to default, so for
 * reference types Create rebuilds it afterwards.
 */
using System;

namespace Helpers
{
	public static class Listener
	{
		public static void Create<T>(ref T listener) where T : new()
		{
			if (listener == null)
			{
				listener = new T();
			}
		}

		public static void Dispose<T>(ref T listener) where T : IDisposable
		{
			if (listener != null)
			{
				listener.Dispose();
			}
			listener = default(T);
		}
	}
}
