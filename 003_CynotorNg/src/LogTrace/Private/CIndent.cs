/*
 * Holds the shared indentation depth for trace output, which Push and Pop change in steps of two.
 * Pop acts only while the depth is above zero, and PoppedToZero records that the depth came back
 * to zero.
 */
namespace Cynotor.Ng.LogTrace.Private
{
  public class CIndent
  {
    #region singleton
    public CIndent() { }
    internal static CIndent Instance { get { return instance; } }
    private static readonly CIndent instance = new CIndent();
    #endregion

    int _Level;
    internal int Level
    {
      get { return _Level; }
      set 
      { 
        _Level = value;
        if (_Level == 0)
          PoppedToZero = true;
      }
    }
    internal bool PoppedToZero { get; set; }
    public void Push()
    {
      _Level +=2;
      PoppedToZero = false;
    }
    public void Pop()
    {
      if (_Level > 0)
      {
        _Level -= 2;
        if (_Level == 0)
          PoppedToZero = true;
      }
    }
  }
}
