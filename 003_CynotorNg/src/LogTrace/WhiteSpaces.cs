/*
 * Caches strings of spaces, where index n holds n spaces, and grows the cache on demand. The
 * constructor prepares lengths 0 to 19, and Get(15) returns 15 spaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Cynotor.Ng.LogTrace
{
  class WhiteSpaces
  {
    public static WhiteSpaces Instance { get { return instance; } }
    List<string> _WhiteSpaces = new List<string>();
    private WhiteSpaces()
    {
      ExpandTo(20);
    }
    void ExpandTo(int Number)
    {
      while (_WhiteSpaces.Count < Number)
      {
        var sb = new StringBuilder();
        for (var i = 0; i < _WhiteSpaces.Count; i++ )
          sb.Append(" ");
        _WhiteSpaces.Add(sb.ToString());
      }
    }
    public string Get(int Number)
    {
      // Growing the cache to Number + 1 entries makes index Number valid.
      ExpandTo(Number + 1);
      return _WhiteSpaces[Number];
    }
    private static readonly WhiteSpaces instance = new WhiteSpaces();
  }
}
