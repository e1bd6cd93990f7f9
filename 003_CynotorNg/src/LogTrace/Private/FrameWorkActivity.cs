/*
 * Passes framework trace switches to the configuration trace source; the per-activity form acts
 * only for ConfigurationActivity and ignores any other activity.
 */
using Cynotor.Ng.Configuration.Private;

namespace Cynotor.Ng.LogTrace.Private
{
  class FrameWorkActivity
  {
    static FrameWorkActivity _instance = new FrameWorkActivity();

    public static FrameWorkActivity Instance {
      get { return _instance; }
    }

    public void SetTraceStatus(bool bTraceOn)
    {
      ConfigTraceSource.Instance.Enable(bTraceOn);
    }

    public void SetTraceStatus(EFrameworkActivity eFrameworkActivity, bool bTraceOn)
    {
      if (eFrameworkActivity == EFrameworkActivity.ConfigurationActivity)
        ConfigTraceSource.Instance.Enable(bTraceOn);
    }
  }
}
