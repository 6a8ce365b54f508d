/*
 * Runs the assigned OnDispose delegate when disposed; a null delegate is skipped.
 */
using System;

namespace LanbeLio.Utilities
{
	public class DisposableAction : IDisposable
	{
		public Action OnDispose;
		public void Dispose()
		{
			if(OnDispose != null)
				OnDispose();
		}
	}
}
