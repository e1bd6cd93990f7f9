namespace Cynotor.Ng.Zennetra.Session
{
    using System;
    using System.Management.Automation.Runspaces;
    using System.Threading;
    using Cynotor.Ng.Connections;
    using Cynotor.Ng.LogTrace;

    /// <summary>
    /// Runs one PowerShell script on one machine through PowerShell remoting: opens a runspace
    /// with the credentials, runs the command there on a new thread and reports its output (one
    /// line per output object, after a line with the client reference) or the error.
    /// </summary>
    class ExecutePowerShellCommand : Session, IInitPowerShell
    {
        private object _ClientReference;
        private IExecutePowerShellCommand _iExecutePowerShellCommand;
        private InitPowerShell _InitPowerShell = new InitPowerShell();
        private int _sessionId;
        private bool _Canceled;

        public String NameOrIpAddress { get; set; }
        public String username { get; set; }
        public String password { get; set; }
        public String command { get; set; }

        public ExecutePowerShellCommand(object ClientReference, IExecutePowerShellCommand iExecutePowerShellCommand)
        {
            _ClientReference = ClientReference;
            _iExecutePowerShellCommand = iExecutePowerShellCommand;
        }

        protected override void Start(int id)
        {
            _sessionId = id;
            using (CLogTrace.FunctionEntry(0, NameOrIpAddress))
            {
                _InitPowerShell.Start(NameOrIpAddress, username, password, this);
            }
        }

        public override void Cancel()
        {
            _Canceled = true;
            _InitPowerShell.Cancel();
        }

        void IInitPowerShell.IInitPowerShell_Done(Runspace remoteRunspace)
        {
            using (CLogTrace.FunctionEntry(0, NameOrIpAddress))
            {
                new Thread(() => Run(remoteRunspace)).Start();
            }
        }

        void IInitPowerShell.IInitPowerShell_Error(string error)
        {
            using (CLogTrace.FunctionEntry(0, NameOrIpAddress))
            {
                finished = true;
                if (_Canceled)
                    return;
                _iExecutePowerShellCommand.Error(_ClientReference, error);
                Finished(_sessionId);
            }
        }

        private void Run(Runspace remoteRunspace)
        {
            string result = null;
            string error = null;
            try
            {
                result = _ClientReference + ":\r\n" + String.Join("\r\n", InitPowerShell.Run(remoteRunspace, command)) + "\r\n";
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            finally
            {
                remoteRunspace.Close();
            }

            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(0, NameOrIpAddress))
                {
                    finished = true;
                    if (_Canceled)
                        return;
                    if (error == null)
                        _iExecutePowerShellCommand.Success(_ClientReference, result);
                    else
                        _iExecutePowerShellCommand.Error(_ClientReference, error);
                    Finished(_sessionId);
                }
            }
        }
    }
}
