/*
 * Callback receiving a management-service reply message on success, or a failure description.
 */
using System;
using Cynotor.Ng.Configuration.Private;

namespace Cynotor.Config.Portal.ManagementService
{
    internal interface IBase
    {
        void Success(ManagementServiceMessage message);
        void Failed(String Description);
    }
}
