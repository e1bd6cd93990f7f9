/*
 * Callback contracts: one receives a resolved IP address, another a session's reply message or
 * failure description.
 */
using System.Net;

using Cynotor.Ng.Configuration.Private;

namespace Cynotor.Config.ManagementService
{
  internal interface IGetManagementServiceIpAddress
  {
    void Result(IPAddress address);
  }

  internal interface IManagementServiceSession
  {
    void Failed(string Description);
    void Success(ManagementServiceMessage msg);
  }
}
