/*
 * Reports how a configuration change ended: a success flag and an error text.
 */
namespace Cynotor.Ng.Configuration
{
    public interface IConfigSetChangeResult
    {
        void ChangeResult(bool bSuccess, string sError);
    }
}
