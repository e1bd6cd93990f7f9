/*
 * Traces entry into a configuration method and indents the trace until disposed, for use in a
 * using block around the method body. When ConfigTrace is disabled the constructor does nothing;
 * otherwise it logs the calling type and method and pushes one indent level, which Dispose pops
 * only if this instance pushed it.
 */
using System;
using System.Diagnostics;

namespace Cynotor.Ng.Configuration.Private
{
    class FunctionEntry : IDisposable
    {
        private Boolean _Indented;

        public FunctionEntry()
        {
            if (ConfigTrace.Enabled)
            {
                // Frame 1 is the method that created this object, not the constructor itself.
                StackFrame sFrame = new StackFrame(1); //Get caller funtion
                ConfigTrace.Trace("Cynotor::Ng::Configuration::" + sFrame.GetMethod().DeclaringType.Name + "." + sFrame.GetMethod().Name);
                cynotor.ng.logtrace.indent.Push();
                _Indented = true;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            if ((ConfigTrace.Enabled) && (_Indented == true))
            {
                cynotor.ng.logtrace.indent.Pop();
                _Indented = false;
            }
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
