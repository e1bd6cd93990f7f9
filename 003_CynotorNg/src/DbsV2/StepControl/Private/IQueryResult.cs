/*
 * Generic internal query outcome: success, or an error carrying a description and an SQL state.
 */
namespace Cynotor.Ng.DbsV2.StepControl.Private
{
    internal interface IQueryResult
    {
        void    IQueryResult_Ok(object systemReferenceQuery, object clientReference);
        void    IQueryResult_Error(object systemReferenceQuery, object clientReference, string errorDescription, string sqlState); 
    }
}
