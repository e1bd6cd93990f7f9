/*
 * Declares one callback that receives a System.Exception passed in by its caller.
 */
using System;

namespace Cynotor
{
    public interface ICynotor
    {
        void ICynotorUnhandledException(System.Exception exception);
    }
}
