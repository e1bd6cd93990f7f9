/*
 * Reports this process's application and library versions to a version server over TCP and keeps
 * the server's answer. Init gathers assembly and VersionInfo data by reflection and starts a DNS
 * lookup. From there the DNS, timer, client and connection callbacks move _eMyState through
 * lookup, connect, send, wait and close. A DNS failure, a connect failure or an early or
 * unexpected close parks the session on a timer that restarts the lookup. The answer is stored
 * when it arrives, but the event that WaitOnServerResponse blocks on is set only once the
 * connection then closes. Exit cancels the pending step and releases the event, and
 * ResendVersionInfo runs Exit then Init under Synchronization.Lock.
 */
using System;
using System.Threading;
using System.Net;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Versioning;
using System.Linq;
using System.Diagnostics;
using static cynotor;
using Cynotor.Ng.LogTrace;
using Activity = Cynotor.Ng.LogTrace.Activity;
using Cynotor.Ng.Connections.Tcp;
using Cynotor.Ng.Connections;
using Cynotor.Ng.Dns;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.TimersV2;


namespace Cynotor.Ng.VersionServer
{
    namespace Internal
    {
        /// <summary>
        /// The version server class is instantiated as a singleton.
        /// </summary>
        public class VersionServer : IDns, ITimers, IClient, IConnection
        {
            /// <summary>
            /// Singleton
            /// </summary>
            public static VersionServer Instance
            {
                get
                {
                    return _instance;
                }
            }
            /// <summary>
            /// Created during type initialization; Init must still run before WaitOnServerResponse,
            /// which needs the event that Init creates.
            /// </summary>
            private static readonly VersionServer _instance = new VersionServer();

            /// <summary>
            /// Message holder for de-/encoding
            /// </summary>
            private VersionServerMessage _cMes = new VersionServerMessage();

            /// <summary>
            /// Versionserver host name, from the VersionServer setting
            /// </summary>
            private String _sVersionServer = System.Configuration.ConfigurationManager.AppSettings["VersionServer"] ?? "versionserver.example";
            /// <summary>
            /// The port is fixed; every DNS retry resolves the same name again.
            /// </summary>
            private int _iVersionServerPort = 1084;

            /// <summary>
            /// Response from the VersionServer
            /// </summary>
            private VersionServerResponse.Response _eServerResponse;

            /// <summary>
            /// One entry per direct reference of the entry assembly, copied into the request's
            /// assemblyInfo array.
            /// </summary>
            private class AssemblyInfo
            {
                public string AssemblyName { get; set; }
                public string AssemblyVersion { get; set; }
                public string AssemblyFrameworkTarget { get; set; }

                public override string ToString()
                {
                    return string.Format("Name -> {0}, Version -> {1}, TargetFramework -> {2}", AssemblyName, AssemblyVersion, AssemblyFrameworkTarget);
                }
            }
            /// <summary>
            /// Rebuilt on every Init, which clears it before filling.
            /// </summary>
            private List<AssemblyInfo> _assemblyInfo = new List<AssemblyInfo>();

            /// <summary>
            /// Dictionary of libraries and their internal version ids
            /// </summary>
            private Dictionary<string, int> _LibraryVersions = new Dictionary<string, int>();

            /// <summary>
            /// Internal version response event
            /// </summary>
            private ManualResetEvent _evServerResponded;

            /// <summary>
            /// System references 
            /// </summary>
            private object _SystemReferenceClient;
            /// <summary>
            /// Set by IClient.Success and cleared by Stopped or Exit; Exit cancels through it in
            /// the two waiting states.
            /// </summary>
            private object _SystemReferenceConnection;

            /// <summary>
            /// Tells Exit which single pending operation to cancel, and tells Stopped whether a
            /// close is expected.
            /// </summary>
            private enum EState
            {
                /// <summary>
                /// A DNS request is outstanding in _dnsRequest.
                /// </summary>
                stateExecutingDns,
                /// <summary>
                /// A retry timer is outstanding in _SystemReferenceTimer.
                /// </summary>
                stateWaitBeforeDnsRetry,
                /// <summary>
                /// A TCP client start is outstanding in _SystemReferenceClient.
                /// </summary>
                stateConnecting,
                /// <summary>
                /// Request sent; a close now leads to a retry.
                /// </summary>
                stateWaitOnResponse,
                /// <summary>
                /// Response stored in _eServerResponse while the connection is still open.
                /// </summary>
                stateReceivedResponse,
                /// <summary>
                /// Final success state: nothing is pending and the event is set.
                /// </summary>
                stateClosedAndReceivedResponse,
            }

            /// <summary>
            /// Session state
            /// </summary>
            private EState _eMyState;
            /// <summary>
            /// Set by ResolveHost and cleared when either DNS callback arrives; Exit cancels it
            /// only in stateExecutingDns.
            /// </summary>
            private DnsRequest _dnsRequest;
            /// <summary>
            /// Every timer start fills it, and it is cleared when the timer expires or Exit cancels
            /// it.
            /// </summary>
            private object _SystemReferenceTimer;

            /// <summary>
            /// Starts resolving the version server and collects the version information to be sent
            /// </summary>
            public void Init()
            {
                // Starts unsignalled, and only Stopped in stateReceivedResponse sets it; a
                // manual-reset event stays set for every later waiter.
                _evServerResponded = new ManualResetEvent(false);

                //
                // Resolve the Versionserver address via DNS
                //
                _eMyState = EState.stateExecutingDns;
                // The state is set before the request so that Exit finds the matching handle to
                // cancel.
                ng.dns.ResolveHost(_sVersionServer, null, this, out _dnsRequest);

                try
                {
                    // GetEntryAssembly returns null when the process was started from unmanaged
                    // code, so the stack is searched instead.
                    var assemblyOfEntryPoint = Assembly.GetEntryAssembly();
                    if (assemblyOfEntryPoint == null)
                    {
                        var trace = new StackTrace(false);
                        // Walks from the outermost frame inward and keeps the last assembly seen
                        // before the first frame whose assembly name starts with
                        // cynotor.framework. Example: frame 3 host, frame 2 application, frames 1
                        // and 0 framework give host, then application, then a break, so the
                        // application assembly is used.
                        for (var i = trace.FrameCount - 1; i >= 0; i--)
                        {
                            var entry = trace.GetFrame(i).GetMethod();
                            if (entry.DeclaringType.Assembly.FullName.StartsWith("cynotor.framework"))
                                break;
                            assemblyOfEntryPoint = entry.DeclaringType.Assembly;
                        }
                    }

                    // GetSubAssemblies is given the predicate of names starting with cynotor. The
                    // entry assembly is then put first, so for a VersionInfo name found twice its
                    // value is the one kept.
                    var assemblies = new List<Assembly>(
                        assemblyOfEntryPoint.GetSubAssemblies(s => s.StartsWith("cynotor")));
                    assemblies.Insert(0, assemblyOfEntryPoint);

                    // Cleared so that a repeated Init, as from ResendVersionInfo, does not append
                    // a second copy.
                    _assemblyInfo.Clear();
                    // Only the entry assembly's direct references are listed, each loaded to read
                    // its TargetFrameworkAttribute; an exception here goes to the outer catch and
                    // ends both loops.
                    foreach (var referencedAssemblyInfo in assemblyOfEntryPoint.GetReferencedAssemblies())
                    {
                        var targetframeworkAttributes = Assembly.Load(referencedAssemblyInfo).GetCustomAttributes(typeof(TargetFrameworkAttribute), false);
                        // Stays empty when the referenced assembly carries no
                        // TargetFrameworkAttribute.
                        string targetframeworkInfo = string.Empty;
                        var targetFrameworkAttribute = targetframeworkAttributes.FirstOrDefault();
                        if (targetFrameworkAttribute != null)
                        {
                            targetframeworkInfo = (targetFrameworkAttribute as TargetFrameworkAttribute)?.FrameworkName;
                        }

                        AssemblyInfo assemblyInfo = new AssemblyInfo
                        {
                            AssemblyFrameworkTarget = targetframeworkInfo,
                            AssemblyName = referencedAssemblyInfo.Name,
                            AssemblyVersion = referencedAssemblyInfo.Version.ToString()
                        };
                        _assemblyInfo.Add(assemblyInfo);
                    }

                    // Each assembly is scanned in its own try, so one that cannot be read is
                    // skipped without stopping the rest.
                    foreach (var assembly in assemblies)
                    {
                        try
                        {
                            // Only public types count, and any public class named exactly
                            // VersionInfo matches, whatever its namespace.
                            foreach (var type in assembly.GetExportedTypes())
                            {
                                if (type.IsClass && type.Name == "VersionInfo")
                                {
                                    string versionName = null;
                                    int? versionInt = null;
                                    // GetFields returns public fields only. GetRawConstantValue
                                    // reads const values and throws for other fields, and the
                                    // per-assembly catch absorbs that, skipping the rest of that
                                    // assembly.
                                    foreach (var field in type.GetFields())
                                    {
                                        // NAME is tested before VERSION, so a field called
                                        // VersionName counts as the name. Example: LibName =
                                        // "core" and LibVersion = 7 give the entry core -> 7, and
                                        // the loop stops once both are found.
                                        var uppercase = field.Name.ToUpper();
                                        if (uppercase.Contains("NAME"))
                                            versionName = Convert.ToString(field.GetRawConstantValue());
                                        else if (uppercase.Contains("VERSION"))
                                            versionInt = Convert.ToInt32(field.GetRawConstantValue());
                                        if (versionName != null && versionInt != null)
                                            break;
                                    }
                                    // A class lacking either field adds nothing. An existing name
                                    // keeps its first value, also across repeated Init calls,
                                    // since this dictionary is never cleared.
                                    if (versionName != null && versionInt != null && !_LibraryVersions.ContainsKey(versionName))
                                        _LibraryVersions.Add(versionName, versionInt.Value);

                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // We are trying to get into all assemblies. Some of them are not managed and will gererate a BadImageFormatexception ...
                        }
                    }
                }
                catch (Exception e)
                {
                    // We are trying to get into all assemblies. Some of them are not managed and will gererate a BadImageFormatexception ...
                }
            }

            /// <summary>
            /// Force resending of version information
            /// </summary>
            public void ResendVersionInfo()
            {
                // Both steps run under one lock, so no other locked caller sees the gap between
                // the old session's teardown and the new lookup.
                using (Synchronization.Lock())
                {
                    // Exit disposes the old event before Init replaces it with a new unsignalled
                    // one.
                    Exit();
                    Init();
                }
            }

            /// <summary>
            /// Exit
            /// </summary>
            public void Exit()
            {
                using (Synchronization.Lock())
                {
                    // Only the operation that matches the current state is outstanding, so only
                    // that one is cancelled.
                    switch (_eMyState)
                    {
                        case EState.stateExecutingDns:
                            if (_dnsRequest != null)
                                _dnsRequest.Cancel();
                            break;

                        case EState.stateWaitBeforeDnsRetry:
                            if (_SystemReferenceTimer != null)
                            {
                                ng.timersv2.Cancel(_SystemReferenceTimer);
                                _SystemReferenceTimer = null;
                            }
                            break;

                        case EState.stateConnecting:
                            ng.connections.tcp.client.Cancel(_SystemReferenceClient);
                            _SystemReferenceClient = null;
                            break;

                        case EState.stateWaitOnResponse:
                            ng.connections.tcp.connection.Cancel(_SystemReferenceConnection);
                            _SystemReferenceConnection = null;
                            break;

                        // The connection is still open here, because Data does not stop it after a
                        // valid response.
                        case EState.stateReceivedResponse:
                            ng.connections.tcp.connection.Cancel(_SystemReferenceConnection);
                            _SystemReferenceConnection = null;
                            break;

                        // Nothing is pending: the connection has already stopped.
                        case EState.stateClosedAndReceivedResponse:
                            break;
                    } // switch (_eState)

                    //
                    // Release event
                    //
                    if (_evServerResponded != null)
                    {
                        // The field is not cleared, so WaitOnServerResponse must not run between
                        // Exit and the next Init.
                        _evServerResponded.Close();
                        _evServerResponded.Dispose();
                    }
                }
            }

            /// <summary>
            /// Wait on Response. Will return OK if already received.
            /// </summary>
            internal VersionServerResponse.Response WaitOnServerResponse()
            {
                // Blocks without a timeout until Stopped sees the close after a response. Once the
                // event is set, every later call returns at once with the stored response.
                _evServerResponded.WaitOne();
                return _eServerResponse;
            }

            /// <summary>
            /// IDns interface
            /// </summary>
            /// <param name="Addresses"></param>
            /// <param name="UserRef"></param>
            void IDns.HostResolved(List<IPAddress> Addresses, object UserRef)
            {
                using (CLogTrace.FwFunctionEntry(Activity.VersionServer))
                {
                    // The request is finished, so Exit must no longer cancel it.
                    _dnsRequest = null;

                    //
                    // Pick one address randomly - good practice
                    //
                    int iSize = Addresses.Count;
                    // The index is the absolute tick count modulo the address count. Example:
                    // TickCount 1234567 with 3 addresses gives 1234567 % 3 = 1, so Addresses[1] is
                    // used.
                    IPAddress ipa = Addresses[Math.Abs(Environment.TickCount) % iSize];
                    ng.logtrace.FwTrace(Activity.VersionServer, "IpEndpoint selected = {0}:{1}", ipa, _iVersionServerPort);

                    //
                    // Change state
                    //
                    _eMyState = EState.stateConnecting;
                    // This object is passed as the client handler, so IClient.Success or
                    // IClient.Failed comes back here; the handle goes to _SystemReferenceClient
                    // for Exit.
                    ng.connections.tcp.client.Start(this,
                                                    null,
                                                    out _SystemReferenceClient,
                                                    ipa.ToString(),
                                                    _iVersionServerPort,
                                                    DataProtocol.Cynotor,
                                                    "VersionServer");

                    //
                    // We are done. Will be connected later on - Client is responsible for automatic recovery
                    //
                }
            }

            /// <summary>
            /// IDns interface
            /// </summary>
            /// <param name="ResultStrings"></param>
            /// <param name="UserRef"></param>
            void IDns.Results(List<string> ResultStrings, object UserRef)
            {
                //
                // Nothing
                //
            }

            /// <summary>
            /// IDns interface
            /// </summary>
            /// <param name="UserRef"></param>
            void IDns.Failed(object UserRef)
            {
                using (CLogTrace.FwFunctionEntry(Activity.VersionServer))
                {
                    //
                    // DNS Session terminated ...
                    //
                    _dnsRequest = null;

                    //
                    // Set a timer, reexecute the DNS session
                    //
                    _eMyState = EState.stateWaitBeforeDnsRetry;
                    // Every retry path uses the same 10 * 1000 delay, and ITimers.Expired then
                    // restarts the lookup.
                    ng.timersv2.Start(10 * 1000, this, null, out _SystemReferenceTimer);
                    // 
                    // Done
                    //
                }
            }

            ///
            /// <summary>
            /// ITimers interface
            /// </summary>
            /// <param name="SystemReference"></param>
            /// <param name="ClientReference"></param>
            void ITimers.Expired(object SystemReference, object ClientReference)
            {
                using (CLogTrace.FwFunctionEntry(Activity.VersionServer))
                {
                    // The timer has fired, so Exit must not cancel it.
                    _SystemReferenceTimer = null;
                    //
                    // Fine - Re-execute DNS request
                    //
                    _eMyState = EState.stateExecutingDns;
                    // Retries repeat without limit: every failed lookup, failed connect or
                    // unexpected close leads back here after the timer.
                    ng.dns.ResolveHost(_sVersionServer, null, this, out _dnsRequest);
                }
            }


            /// <summary>
            /// IClient interface
            /// </summary>
            /// <param name="systemReferenceClient"></param>
            /// <param name="clientReferenceClient"></param>
            /// <param name="systemReferenceConnection"></param>
            /// <param name="interfaceConnection"></param>
            /// <param name="clientReferenceConnection"></param>
            void IClient.Success(object systemReferenceClient,
                                     object clientReferenceClient,
                                     object systemReferenceConnection,
                                     out IConnection interfaceConnection,
                                     ref object clientReferenceConnection)
            {
                using (CLogTrace.FwFunctionEntry(Activity.VersionServer))
                {
                    //
                    // Return interface
                    //
                    interfaceConnection = this;
                    // Returning this makes Data and Stopped for the new connection arrive on this
                    // object, and the handle is kept for Exit.
                    _SystemReferenceConnection = systemReferenceConnection;

                    //
                    // Success - Send version information
                    //
                    _cMes.Clear();

                    // The message is cleared first because Data decodes responses into this same
                    // object.
                    _cMes.CMessageType.Present = true;
                    _cMes.CMessageType.eMesType = VersionServerMessage.EMessageType.mtVersionRequest;

                    _cMes.CVersionInfo.Present = true;
                    _cMes.CVersionInfo.sApplicationName = ng.ApplicationName;
                    _cMes.CVersionInfo.sHostName = Environment.MachineName;
                    _cMes.CVersionInfo.sSpecifier = ng.ApplicationInstance;
                    _cMes.CVersionInfo.iMajorVersion = ng.ApplicationMajorVersion;
                    _cMes.CVersionInfo.iMinorVersion = ng.ApplicationMinorVersion;
                    _cMes.CVersionInfo.iBuildVersion = ng.ApplicationBuildNumber;
                    _cMes.CVersionInfo.iFrameworkVersion = 1007; 
                    _cMes.CVersionInfo.sApplicationLanguage = "C#";
                    // Reports the process bitness: a 64-bit process sends x64 and any other sends
                    // Win32.
                    _cMes.CVersionInfo.sAppType = Environment.Is64BitProcess ? "x64" : "Win32";
                    // Environment.Version gives the common language runtime version, and that is
                    // what this field carries.
                    _cMes.CVersionInfo.sOsSpecificInfo = Environment.Version.ToString();
                   _cMes.CVersionInfo.sAppSpecificInfo = cynotor.InitParameters.ApplicationSpecificInfoForVersionServer;

                    // Library entries fill array slots 0 to n-1 in the dictionary's enumeration
                    // order.
                    int i = 0;
                    foreach (var keyValuePair in _LibraryVersions)
                    {
                        _cMes.CVersionInfo.ieaLibraryVersion[i].Present = true;
                        _cMes.CVersionInfo.ieaLibraryVersion[i].sName = keyValuePair.Key;
                        _cMes.CVersionInfo.ieaLibraryVersion[i].iVersion = keyValuePair.Value;
                        i++;
                    }

                    // The index restarts at 0 because assemblyInfo is a separate array.
                    i = 0;
                    foreach (var assemblyInfo in _assemblyInfo)
                    {
                        _cMes.CVersionInfo.assemblyInfo[i].Present = true;
                        _cMes.CVersionInfo.assemblyInfo[i].Name = assemblyInfo.AssemblyName;
                        _cMes.CVersionInfo.assemblyInfo[i].Version = assemblyInfo.AssemblyVersion;
                        _cMes.CVersionInfo.assemblyInfo[i].TargetFramework = assemblyInfo.AssemblyFrameworkTarget;
                        i++;
                    }


                    // Encode the message

                    _cMes.Encode();

                    //
                    // Trace the session
                    //
                    ng.logtrace.FwTraceMultiLineFunctionParameter(Activity.VersionServer, 
                                                                   "VersionServerMessage", 
                                                                   _cMes);

                    //
                    // Change state
                    //
                    _eMyState = EState.stateWaitOnResponse;

                    //
                    // Send it
                    //
                    ng.connections.tcp.connection.Send(systemReferenceConnection,
                                                       _cMes.EncodedBuffer,
                                                       0,
                                                       _cMes.EncodedBufferSize);
                }
            }

            /// <summary>
            /// IClient interface
            /// </summary>
            /// <param name="systemReferenceClient"></param>
            /// <param name="clientReferenceSender"></param>
            /// <param name="description"></param>
            void IClient.Failed(object systemReferenceClient,
                                    object clientReferenceSender,
                                    String description)
            {
                using (CLogTrace.FwFunctionEntry(Activity.VersionServer))
                {
                    //
                    // Old session is dead - start a new attempt with DNS
                    //
                    ng.logtrace.FwTrace(Activity.VersionServer, "Socketerror = {0}", description);

                    // The whole cycle restarts from DNS after the timer instead of reconnecting to
                    // the address already chosen.
                    _eMyState = EState.stateWaitBeforeDnsRetry;
                    ng.timersv2.Start(10 * 1000, this, null, out _SystemReferenceTimer);
                    //
                    // Done
                    //
                }
            }

            /// <summary>
            /// IConnection interface
            /// </summary>
            /// <param name="systemReference"></param>
            /// <param name="ClientReference"></param>
            /// <param name="Data"></param>
            /// <param name="Offset"></param>
            /// <param name="Count"></param>
            void IConnection.Data(object systemReference, 
                                     object ClientReference, 
                                     byte[] Data, int Offset, int Count)
            {
                using (CLogTrace.FwFunctionEntry(Activity.VersionServer))
                {
                    // The decode overwrites the request's fields, since the response lands in the
                    // same _cMes.
                    if (!_cMes.Decode(Data, Offset, Count))
                    {
                        ng.logtrace.Log("Received an undecodable response from the versionserver");
                        // The state stays stateWaitOnResponse, so if Stopped follows, it schedules
                        // a retry.
                        ng.connections.tcp.connection.Stop(systemReference);
                        return;
                    }

                    //
                    // Did we decode a VersionResponse IE ?
                    //
                    if (!_cMes.CVersionResponse.Present)
                    {
                        ng.logtrace.Log("Missing IE VersionServerResponse IE in response from the versionserver");
                        ng.connections.tcp.connection.Stop(systemReference);
                        return;
                    }

                    //
                    // It is a response - evaluate it
                    //
                    ng.logtrace.FwTraceMultiLineFunctionParameter(Activity.VersionServer, 
                                                                   "VersionServerMessage", 
                                                                   _cMes);

                    // The connection is left open, and waiters are released only when the server
                    // then closes it, which Stopped handles in stateReceivedResponse.
                    _eServerResponse = _cMes.CVersionResponse.eResponse.Value;
                    _eMyState = EState.stateReceivedResponse;
                    //
                    // Done
                    //
                }
            }

            /// <summary>
            /// IConnection interface
            /// </summary>
            /// <param name="systemReference"></param>
            /// <param name="ClientReference"></param>
            /// <param name="bAbnormal"></param>
            /// <param name="abnormalReason"></param>
            void IConnection.Stopped(object systemReference, 
                                        object ClientReference, 
                                        bool bAbnormal, 
                                        String abnormalReason)
            {
                using (CLogTrace.FwFunctionEntry(Activity.VersionServer))
                {
                    //
                    // Clear Reference
                    //
                    _SystemReferenceConnection = null;

                    // Only a close after a stored response counts as success; a close while
                    // waiting on the response, or in any other state, starts a retry timer.
                    switch (_eMyState)
                    {
                        //
                        // Connection closed before a response was received
                        //
                        case EState.stateWaitOnResponse:
                            {
                                //
                                // Unacceptable - restart after some seconds
                                //
                                ng.logtrace.Log("Versionserver closed connection before returning response");
                                _eMyState = EState.stateWaitBeforeDnsRetry;
                                ng.timersv2.Start(10 * 1000, this, null, out _SystemReferenceTimer);
                                return;
                            } // no break

                        //
                        // Normal exit of the session after the response has been received
                        //
                        case EState.stateReceivedResponse:
                            {
                                //
                                // Ok
                                //
                                _eMyState = EState.stateClosedAndReceivedResponse;
                                // Wakes every WaitOnServerResponse caller, and each then reads the
                                // _eServerResponse set in Data.
                                _evServerResponded.Set();
                                return;
                            } // no break
                    } // switch (_eMyState)

                    //
                    // Unacceptable - restart after some seconds
                    //
                    ng.logtrace.Log("Versionserver closed in unexpected state {0}",
                                     _eMyState.ToString());
                    // Any other state, such as stateClosedAndReceivedResponse on a repeated stop,
                    // also restarts the cycle from DNS.
                    _eMyState = EState.stateWaitBeforeDnsRetry;
                    ng.timersv2.Start(10 * 1000, this, null, out _SystemReferenceTimer);
                    //
                    // Done
                    //
                }
            }

        } // VersionServer
    } // internal
} // Cynotor.Ng.VersionServer
