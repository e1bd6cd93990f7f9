/*
 * Switches application trace on and off with a global flag plus a list of disabled activity
 * numbers. Activity 0 follows only the global flag; any other activity is on unless it is listed.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Diagnostics;

namespace Cynotor.Ng.LogTrace.Private
{
  class UserApplicationActivity
  {
    private UserApplicationActivity()
    {
      _bEnabled = true;
      _listDisabled = new List<uint>();
    }
    static UserApplicationActivity _instance = new UserApplicationActivity();
    public static UserApplicationActivity Instance
    {
      get { return _instance; }
    }

    bool _bEnabled;
    List<uint> _listDisabled;

    public void SetTraceStatus(bool bTraceOn)
    {
      // The global flag is kept apart from the list, so turning it back on restores the earlier
      // per-activity settings.
      _bEnabled = bTraceOn;
    }

    public void SetTraceStatus(uint Activity, bool bTraceOn)
    {
      // Disabling adds the activity once and enabling removes it, so the list holds no duplicates.
      bool bDisabled = _listDisabled.Exists(delegate(uint uiVal) { return uiVal == Activity; });
      if (bTraceOn == false)
      {
        if (!bDisabled)
          _listDisabled.Add(Activity);
      }
      else
      {
        if (bDisabled)
          _listDisabled.Remove(Activity);
      }
    }

    public bool TraceEnabled(uint Activity)
    {
      if (!_bEnabled)
        return false;
      if (Activity == 0)
        return true;
      bool bDisabled = _listDisabled.Exists(delegate(uint uiVal) { return uiVal == Activity; });
      if (bDisabled)
        return false;
      return true;
    }
  }
}
