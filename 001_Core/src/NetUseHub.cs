/*
 * Exposes the shared connect and delete singletons through static fields for callers.
 */
using ZENNETRA.Core;

public class NetUseHub {
  public class NetUseRegistry {
    public static NetUse netuse = ZENNETRA.Core.NetUseImplementation.Instance;
    public static DeleteNetUse deltenetuse = ZENNETRA.Core.DeleteNetUseImplementation.Instance;
  }
}
