/*
 * Common base of portal session classes. Its protected constructor only traces entry and limits
 * construction to subclasses.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Config.Portal
{
    // ReSharper disable once ClassNeverInstantiated.Global
    internal class Base
    {
        protected Base()
        {
            using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
            {
            }
        }
    }
}
