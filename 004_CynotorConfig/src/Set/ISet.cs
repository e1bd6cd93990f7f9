/*
 * Callback reporting success, or failure with a description, each with system and client
 * references.
 */
using System;
using Cynotor.Ng.Configuration.Private;
namespace Cynotor.Config.Set
{
    public interface ISet
    {
        void Success(Object SystemReference, Object ClientReference);
        void Failed(Object SystemReference, Object ClientReference, String Description);
    }
}
