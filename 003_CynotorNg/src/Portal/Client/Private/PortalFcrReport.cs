/*
 * Builds and sends a status message saying that a named client portal is up or down. Both messages
 * carry the portal name as key field plus a description, and differ only in error type (eOk or
 * eError) and wording.
 */
using System;
using Cynotor.Ng.Fcr;

namespace Cynotor.Ng.Portal.Client.Private
{
  class PortalFcrReport
  {
    public static void ReportClientPortalUp(String sPortalName)
    {

      StatusMessage msg = new StatusMessage(StatusInterfaceData.EErrorType.eOk, StatusInterfaceData.EError.eErrorPortalClient);
      msg.AddKeyField(StatusInterfaceData.EField.eFieldPortalname, sPortalName);
      // Doubled braces in the format string print literal braces around the portal name.
      msg.AddField(StatusInterfaceData.EField.eFieldDescription, String.Format("NG_Framework:The client portal {{{0}}} is up", sPortalName));
      cynotor.ng.fcr.Send(msg);

    }

    public static void ReportClientPortalDown(string sPortalName)
    {
      StatusMessage msg = new StatusMessage(StatusInterfaceData.EErrorType.eError, StatusInterfaceData.EError.eErrorPortalClient);
      msg.AddKeyField(StatusInterfaceData.EField.eFieldPortalname, sPortalName);
      msg.AddField(StatusInterfaceData.EField.eFieldDescription, String.Format("NG_Framework:The client portal {{{0}}} is down", sPortalName));
      cynotor.ng.fcr.Send(msg);
    }
  }
}
