/*
 * Reports a runtime problem found by any caller. The public methods build the description, using
 * string.Format only when arguments are given, and pass it to one private method. That method
 * finds the original caller through the stack. It fills a StatusMessage with the file, line,
 * function, description, version and optional concerning process or instance, then sends it
 * through FcrControl. Afterwards it writes a log line and starts a trace dump.
 */
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;

using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Fcr;
using Cynotor.Ng.LogTrace.Private;
using Activity = Cynotor.Ng.LogTrace.Activity;

namespace Cynotor.Ng.Guard
{
    public class Guard
    {
        /// <summary>
        /// Singleton accessor; the field is created eagerly by the static initializer.
        /// </summary>
        public static Guard Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// NoInlining on every entry point keeps each one as its own stack frame. Without it,
        /// StackFrame(2) in PrivateSendMailToProgrammer could point past the real caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MailProgrammer( string Description, string sConcerningProcess = null, int iConcerningInstance = -1 )
        {
            using (CLogTrace.FwFunctionEntry(Activity.Fcr))
            {
                // Description is passed last here, unlike in the public signature.
                PrivateSendMailToProgrammer( sConcerningProcess, iConcerningInstance, Description );
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SendMailToProgrammer( string Description, params object[] args )
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Fcr))
            {
                // Formatting runs only when args are present, so a description with literal braces
                // and no args is passed unchanged. With args, "Port {0} busy" and 5060 become
                // "Port 5060 busy".
                if (args == null || args.Length == 0)
                {
                    PrivateSendMailToProgrammer( null, -1, Description );
                }
                else
                {
                    PrivateSendMailToProgrammer( null, -1, string.Format( Description, args ) );
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SendMailToProgrammerWithConcerningProcess( string sConcerningProcess, string Description, params object[] args )
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Fcr))
            {
                // Same pattern as above, with a concerning process and -1 meaning no instance.
                if (args == null || args.Length == 0)
                {
                    PrivateSendMailToProgrammer( sConcerningProcess, -1, Description );
                }
                else
                {
                    PrivateSendMailToProgrammer( sConcerningProcess, -1, string.Format( Description, args ) );
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SendMailToProgrammerWithConcerningProcessAndInstance( string sConcerningProcess, int iConcerningInstance, string Description, params object[] args )
        {
            using (CLogTrace.FwFunctionEntry(Activity.Fcr))
            {
                // Same pattern, with both a concerning process and an instance.
                if (args == null || args.Length == 0)
                {
                    PrivateSendMailToProgrammer( sConcerningProcess, iConcerningInstance, Description );
                }
                else
                {
                    PrivateSendMailToProgrammer( sConcerningProcess, iConcerningInstance, string.Format( Description, args ) );
                }
            }
        }



        // PrivateSendMailToProgrammer is the base send mail procedure.
        // It is always called directly from one of the public methods above, so the
        // original caller is at a known position in the callstack (two frames up).

        // This should never be called outside of guard
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PrivateSendMailToProgrammer( string sConcerningProcess, int iConcerningInstance, string Description )
        {
            using (CLogTrace.FwFunctionEntry(Activity.Fcr))
            {
                StatusMessage pMessage = new Cynotor.Ng.Fcr.StatusMessage( StatusInterfaceData.EErrorType.eInfo,
                                                                    StatusInterfaceData.EError.eErrorSendMailToProgrammer );

                // Frame 0 is this method, 1 is the public wrapper, and 2 is the wrapper's caller.
                // Passing true asks for file and line info, which can be missing, hence the null
                // checks below.
                StackFrame stackframe = new StackFrame( 2, true );

                string sFilename = stackframe.GetFileName();
                int iLine = stackframe.GetFileLineNumber();
                if ( sFilename != null )
                {
                    cynotor.ng.logtrace.FwTraceFunctionParameter( Activity.Fcr, "File       ",  sFilename  );
                    cynotor.ng.logtrace.FwTraceFunctionParameter( Activity.Fcr, "Line       ",  iLine );
                }
                // Identifies the caller as "Namespace.Type:Method", with the full declaring type
                // name and the method name joined by a colon.
                cynotor.ng.logtrace.FwTraceFunctionParameter( Activity.Fcr, "Function   ",  stackframe.GetMethod().DeclaringType.FullName + ":" + stackframe.GetMethod().Name );
                cynotor.ng.logtrace.FwTraceFunctionParameter( Activity.Fcr, "Description",  Description );

                // The concerning process becomes a key field only when a caller supplied one.
                if ( sConcerningProcess != null )
                {
                    pMessage.AddKeyField( StatusInterfaceData.EField.eFieldConcerningProcess, sConcerningProcess );
                }

                // File and line are added only when the frame has a file name, so both are absent
                // together.
                if ( sFilename != null )
                {
                    pMessage.AddKeyField( StatusInterfaceData.EField.eFieldFileName, sFilename );
                    pMessage.AddKeyField( StatusInterfaceData.EField.eFieldLine, iLine );
                }
                pMessage.AddKeyField( StatusInterfaceData.EField.eFieldFunctionCall, stackframe.GetMethod().DeclaringType.FullName + ":" + stackframe.GetMethod().Name );
                pMessage.AddKeyField( StatusInterfaceData.EField.eFieldDescription,  Description );

                // The version is added with AddField, not AddKeyField, unlike the fields above.
                pMessage.AddField( StatusInterfaceData.EField.eFieldVersion, cynotor.ng.ApplicationVersion );

                // -1 is the sentinel for no instance, and in that case ConcerningInstance is left
                // as it is.
                if ( iConcerningInstance != -1 )
                {
                    pMessage.ConcerningInstance = iConcerningInstance;
                }
                // The message is sent before the log line and trace dump.
                FcrControl.Instance.Send( pMessage );

                // When no file name was found, sFilename is null and formats as an empty string in
                // this line.
                cynotor.ng.logtrace.Log("{0} ({1}[{2}] - {3})", Description, sFilename, iLine, stackframe.GetMethod().DeclaringType.FullName + ":" + stackframe.GetMethod().Name );

                Cynotor.Ng.LogTrace.Private.TraceFatalDump.Instance.DumpTraceOnBehalfOfSendMailToProgrammer();
            }
        }



        private static readonly Guard instance = new Guard();

    }
}
