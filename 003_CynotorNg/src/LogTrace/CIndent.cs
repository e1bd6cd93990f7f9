using System;

namespace Cynotor.Ng.LogTrace
{
	public sealed class CIndent : IDisposable
	{
		/// <summary>
		/// Indentation is pushed on construction and popped on Dispose, so use this in a using
		/// block to keep the two balanced.
		/// </summary>
		public CIndent()
		{
            Private.CIndent.Instance.Push();
		}

		public void Dispose()
		{
            Private.CIndent.Instance.Pop();
			GC.SuppressFinalize(this);
		}


		
	}
	
}
