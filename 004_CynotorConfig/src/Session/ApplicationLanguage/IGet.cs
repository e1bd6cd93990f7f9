/*
 * Callback receiving an application language on success, or a failure description, each with
 * system and client references.
 */
using System;
using Cynotor.Ng.Configuration.Private;
namespace Cynotor.Config.Session.ApplicationLanguage
{
    public interface IGet
    {
        void Success(Object SystemReference, Object ClientReference, ManagementServiceMessage.EApplicationLanguage Language);
        void Failed(Object SystemReference, Object ClientReference, String Description);
    }
}
