/*
 * Callback receiving nodes and a root key on success, or a failure description.
 */
using System;
using Cynotor.Ng.Configuration.Private;
namespace Cynotor.Config.Get
{
  public interface IGet
  {
    void Success(Object SystemReference, Object ClientReference, NodeList Nodes, string[] RootKey);
    void Failed(Object SystemReference, Object ClientReference, String Description);
  }
}
