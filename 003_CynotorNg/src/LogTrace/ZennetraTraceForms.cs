namespace Cynotor.Ng.LogTrace
{
  /// <summary>
  /// Trace flags the ZENNETRA sessions and workers pass to CLogTrace.FunctionEntry(int): int constants,
  /// so they bind to the int form (an enum would bind to FunctionEntry(Enum), which casts to Activity).
  /// E_TF1 is Application activity 1, traced by default like every Application activity.
  /// </summary>
  public static class E_TF
  {
    public const int E_TF1 = 1;
  }
  /// <summary>
  /// Trace levels for logtrace.Trace(int, format, args); ALWAYS is Application activity 0 (General).
  /// </summary>
  public static class TraceLevel
  {
    public const int ALWAYS = 0;
  }
}
