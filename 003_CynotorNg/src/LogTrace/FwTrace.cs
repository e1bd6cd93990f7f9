using System;

namespace Cynotor.Ng.LogTrace
{
  /// <summary>
  /// A framework function entry, returned by CLogTrace.FwFunctionEntry; disposing it ends the entry.
  /// </summary>
  public interface FwTrace : IDisposable
  {
  }

  /// <summary>
  /// Tracing categories of the old trace switches; TRC_LOG_CATEGORY_5 traces as activity 5.
  /// </summary>
  public enum ETracingLevel
  {
    TRC_LOG_CATEGORY_5 = 5,
  }
}
