/*
 * Starts remote tool sessions for machines picked in the UI and relays their outcomes to the
 * IIFMSession given at construction. Each Start method looks machines up by Name in
 * MachineFolder.Instance.Machines and decrypts a stored password with CSBase.Crypto.QDecryptAES
 * when one is present. It then fills a session object from the machine and ZENNETRAOptions, adds
 * it to a new SessionList and calls start with this object as callback owner. The explicit
 * interface methods are those callbacks: errors go to IIFMSession_Error and completions to
 * IIFMSession_Done. Some pass the reference they receive and others pass the one stored at
 * construction.
 */
using CSBase;
using Cynotor.Ng.Zennetra.Session;
using ZENNETRA.Data;
using System;
using System.Collections.Generic;
using Cynotor.Ng.LogTrace;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Linq;
using System.Management.Automation;

namespace ZENNETRA
{ 
    /// <summary>
    /// Implements every callback interface the session types here take, so this one instance is
    /// handed to each session and each SessionList as owner.
    /// </summary>
    class ZENNETRASession :  ISessionList, IRemoteDesktop, INetUse,ITelnet,ISinglePowerShell,ISSH,IUnmapDrive, IEventLogGuard, IVNC, IWinSCP
    {
        /// <summary>
        /// Receiver of the error and done reports that the callbacks below forward.
        /// </summary>
        private readonly IIFMSession _iZENNETRASession;
        /// <summary>
        /// Reference passed on by ISessionList.Finished and INetUse.Error instead of the reference
        /// those callbacks receive.
        /// </summary>
        private readonly object _ClientReference;

        public ZENNETRASession(object ClientReference, IIFMSession iZENNETRASession)
        {
            _ClientReference = ClientReference;

            _iZENNETRASession = iZENNETRASession;
        }

        #region RDP

        /// <summary>
        /// Builds one RemoteDesktopV2 per selected name and starts them all with a single start
        /// call after the loop.
        /// </summary>
        public void StartRDP(List<String> SelectedMachines, int SelectedScreen)
        {
            using (CLogTrace.FunctionEntry())
            {
                Cynotor.Ng.Zennetra.Session.SessionList lSessionList = new Cynotor.Ng.Zennetra.Session.SessionList();

                //screen selection is given
                //When the ZENNETRA is started in mac for the first time, ZENNETRAOptions.GUIOptions.SelectedScreenIndex will be -1
                if (SelectedScreen < 0)
                {
                    SelectedScreen = 0;
                }

                foreach (String machine in SelectedMachines)
                {
                    // Names are matched exactly and case-sensitively, and the first machine with
                    // that Name is used.
                    ZENNETRA.Data.MachineFolder.Machine m = ZENNETRA.Data.MachineFolder.Instance.Machines.FirstOrDefault(x => x.Name == machine);
                    
                    String password;
                    // Decrypt password
                    // No password is fine for RDP
                    if (!String.IsNullOrEmpty(m.Password))
                    {
                        // Only a non-empty stored password is decrypted; null or empty is passed
                        // on unchanged, so the session gets no password.
                        password = CSBase.Crypto.QDecryptAES(m.Password);
                    }
                    else
                        password = m.Password;
                    
                    // Both paths use ZENNETRAOptions.allScreens[SelectedScreen] and clamp only
                    // negatives to 0, so a too large index throws before any session starts.
                    RemoteDesktopV2 lRemoteDesktop = new RemoteDesktopV2(m.Name, this, m.Name, m.Address, m.UserName, password, ZENNETRAOptions.allScreens[SelectedScreen]);
                    lSessionList.Add(lRemoteDesktop);
                }

                lSessionList.start("RDP", 1, this);

            }
        }

        /// <summary>
        /// Single-machine variant that builds the RemoteDesktop type and reports an unknown name
        /// instead of starting anything.
        /// </summary>
        public void StartRDP(String NameOrIPAddress, int SelectedScreen)
        {
            using (CLogTrace.FunctionEntry())
            {
                Cynotor.Ng.Zennetra.Session.SessionList lSessionList = new Cynotor.Ng.Zennetra.Session.SessionList();
                ZENNETRA.Data.MachineFolder.Machine m = new ZENNETRA.Data.MachineFolder.Machine();
                m = ZENNETRA.Data.MachineFolder.Instance.Machines.FirstOrDefault(x => x.Name == NameOrIPAddress);

                if (m == null)
                {
                    CLogTrace.Instance.Trace("{0} does not exist, RDP session not possible", NameOrIPAddress);
                    String message = String.Format("{0} does not exist, RDP session not possible", NameOrIPAddress);
                    // Reported with the text "RDP" as the client reference rather than
                    // _ClientReference.
                    _iZENNETRASession.IIFMSession_Error("RDP",message);
                    return;
                }

                String password;
                // Decrypt password
                // No password is fine for RDP
                if (!String.IsNullOrEmpty(m.Password))
                {
                    password = CSBase.Crypto.QDecryptAES(m.Password);
                }
                else
                    password = m.Password;

                //When the ZENNETRA is started in mac for the first time, ZENNETRAOptions.GUIOptions.SelectedScreenIndex will be -1
                if (SelectedScreen < 0)
                {
                    SelectedScreen = 0;
                }

                RemoteDesktop lRemoteDesktop = new RemoteDesktop(m.Name, this, m.Name, m.Address, m.UserName, password, ZENNETRAOptions.allScreens[SelectedScreen]);
                lSessionList.Add(lRemoteDesktop);

                lSessionList.start("RDP", 5, this);

            }
        }

        /// <summary>
        /// Only opens a trace scope, so RDP errors are not passed to _iZENNETRASession.
        /// </summary>
        void IRemoteDesktop.Error(object ClientReference)
        {
            using (CLogTrace.FunctionEntry())
            {
            }
        }

        #endregion
        #region Netuse
        /// <summary>
        /// Maps one share path onto every selected machine; the path is parsed once, before the
        /// loop.
        /// </summary>
        public void StartNetUse(List<TagsByMachine> SelectedMachines, String NetUsePath)
        {
            using (CLogTrace.FunctionEntry())
            {
                Cynotor.Ng.Zennetra.Session.SessionList lSessionList = new Cynotor.Ng.Zennetra.Session.SessionList();
                // For \\[Machine]\share\dir\sub the split gives "", "", "[Machine]", "share",
                // "dir", "sub", so sharename is share and path becomes dir\sub\; at least four
                // segments are needed for index 3.
                string[] testSplit = NetUsePath.Split('\\');
                string sharename = testSplit[3];
                string path = "";
                for (int i = 4; i < testSplit.Length; i++)
                {
                    // An empty segment, from a doubled or trailing backslash, adds a lone
                    // backslash instead of a name followed by one.
                    if (testSplit[i] != "")
                    {
                        path += testSplit[i] + "\\";
                    }
                    else
                    {
                        path += "\\";
                    }
                }
                foreach (TagsByMachine machine in SelectedMachines)
                {
                    // The machine name, not its stored address, is used as the target.
                    NetUse lNetUse = new NetUse(machine.MachineName, this);
                    ZENNETRA.Data.MachineFolder.Machine m = ZENNETRA.Data.MachineFolder.Instance.Machines.FirstOrDefault(x => x.Name == machine.MachineName);

                    // No password is fine for NetUse
                    lNetUse.NameOrIpAddress = machine.MachineName;

                    if (m.Password != "" && m.Password != null)
                        lNetUse.password = CSBase.Crypto.QDecryptAES(m.Password);
                    else
                        lNetUse.password = m.Password;

                    lNetUse.username = m.UserName;
                    lNetUse.sharename = sharename;
                    // The screen comes from the saved options, not from a caller argument. A
                    // SelectedScreenIndex of -1 from the first run is clamped to 0 here.
                    lNetUse.screen = ZENNETRAOptions.allScreens[Math.Max(0, ZENNETRAOptions.GUIOptions.SelectedScreenIndex)];
                    lNetUse.path = path;
                    lSessionList.Add(lNetUse);
                }

                // Started once for all machines after the loop; an empty selection still calls
                // start, on an empty list.
                lSessionList.start("NetUse", 1, this);

            }
        }

        /// <summary>
        /// Success is only traced and not reported further.
        /// </summary>
        void INetUse.Success(object ClientReference)
        {
            using (CLogTrace.FunctionEntry())
            {
            }
        }

        void INetUse.Error(object ClientReference, string s)
        {
            using (CLogTrace.FunctionEntry())
            {
                // Passes the stored _ClientReference rather than the reference the NetUse session
                // supplied.
                _iZENNETRASession.IIFMSession_Error(_ClientReference, s);
            }
        }
        #endregion
        #region Telnet
        /// <summary>
        /// Telnet gets only the machine's address and the PuTTY path; no user name or password is
        /// set.
        /// </summary>
        public void StartTelnet(List<String> SelectedMachines)
        {
            using (CLogTrace.FunctionEntry())
            {
                Cynotor.Ng.Zennetra.Session.SessionList lSessionList = new Cynotor.Ng.Zennetra.Session.SessionList();

                foreach (String machine in SelectedMachines)
                {
                    ZENNETRA.Data.MachineFolder.Machine m = ZENNETRA.Data.MachineFolder.Instance.Machines.FirstOrDefault(x => x.Name == machine);

                    Cynotor.Ng.Zennetra.Session.Telnet lTelnet = new Cynotor.Ng.Zennetra.Session.Telnet(m.Name, this);
                    
                    lTelnet.NameOrIpAddress = m.Address;
                    lTelnet.puttylocation = ZENNETRAOptions.GUIOptions.PuttyPath;
                    lSessionList.Add(lTelnet);

                    // Here start is called inside the loop, after each Add on the same list,
                    // unlike StartRDP and StartNetUse; with an empty selection it is never called.
                    lSessionList.start("Telnet", 1, this);

                }
            }
        }

        void ITelnet.Error(object ClientReference, string error)
        {
            using (CLogTrace.FunctionEntry())
            {
                using (CLogTrace.FunctionEntry())
                {
                    _iZENNETRASession.IIFMSession_Error(ClientReference, error);

                }
            }
        }
        #endregion
        #region PowerShell
        /// <summary>
        /// Sets address, user name and decrypted password per machine, and like StartTelnet calls
        /// start after each Add.
        /// </summary>
        public void StartPowerShell(List<String> SelectedMachines)
        {
            using (CLogTrace.FunctionEntry())
            {
                Cynotor.Ng.Zennetra.Session.SessionList lSessionList = new Cynotor.Ng.Zennetra.Session.SessionList();

                foreach (String machine in SelectedMachines)
                {
                    ZENNETRA.Data.MachineFolder.Machine m = ZENNETRA.Data.MachineFolder.Instance.Machines.FirstOrDefault(x => x.Name == machine);

                    SinglePowerShell lPowerShell = new SinglePowerShell(m.Name, this);
                    lPowerShell.NameOrIpAddress = m.Address;
                    lPowerShell.username = m.UserName;
                    // No password needed for Power Shell
                    if (!String.IsNullOrEmpty(m.Password))
                        lPowerShell.password = CSBase.Crypto.QDecryptAES(m.Password);
                    else
                        lPowerShell.password = m.Password;
                    
                    lSessionList.Add(lPowerShell);
                    lSessionList.start("PowerShell", 1, this);
                }
            }
        }

        void ISinglePowerShell.Error(object ClientReference,string error)
        {
            using (CLogTrace.FunctionEntry())
            {
                _iZENNETRASession.IIFMSession_Error(ClientReference, error);

            }
        }
        #endregion
        #region PuttySSH
        /// <summary>
        /// Runs through PuTTY like Telnet but also sets the stored user name and decrypted
        /// password.
        /// </summary>
        public void StartSSH(List<String> SelectedMachines)
        {
            using (CLogTrace.FunctionEntry())
            {
                Cynotor.Ng.Zennetra.Session.SessionList lSessionList = new Cynotor.Ng.Zennetra.Session.SessionList();

                foreach (String machine in SelectedMachines)
                {
                    ZENNETRA.Data.MachineFolder.Machine m = ZENNETRA.Data.MachineFolder.Instance.Machines.FirstOrDefault(x => x.Name == machine);
                    Cynotor.Ng.Zennetra.Session.SSH lSSH = new Cynotor.Ng.Zennetra.Session.SSH(m.Name, this);
                    

                    lSSH.NameOrIpAddress = m.Address;
                    lSSH.puttylocation = ZENNETRAOptions.GUIOptions.PuttyPath;
                    lSSH.username = m.UserName;

                    if (!String.IsNullOrEmpty(m.Password))
                        lSSH.password = CSBase.Crypto.QDecryptAES(m.Password);
                    else
                        lSSH.password = m.Password;

                    lSessionList.Add(lSSH);

                    lSessionList.start("SSH", 1, this);

                }
            }
        }
        #endregion
        #region VNC

        /// <summary>
        /// Targets the machine name rather than its address and always sends an empty password; the
        /// stored password is not read.
        /// </summary>
        public void StartVNC(List<String> SelectedMachines)
        {
            using (CLogTrace.FunctionEntry())
            {
                Cynotor.Ng.Zennetra.Session.SessionList lSessionList = new Cynotor.Ng.Zennetra.Session.SessionList();

                foreach (String machine in SelectedMachines)
                {
                    ZENNETRA.Data.MachineFolder.Machine m = ZENNETRA.Data.MachineFolder.Instance.Machines.FirstOrDefault(x => x.Name == machine);

                    Cynotor.Ng.Zennetra.Session.VNC lVNC = new Cynotor.Ng.Zennetra.Session.VNC(m.Name, this);
                    lVNC.NameOrIpAddress = m.Name;
                    lVNC.password = "";
                    lVNC.vnclocation = ZENNETRA.Data.ZENNETRAOptions.GUIOptions.VNCPath;
                    lSessionList.Add(lVNC);

                    lSessionList.start("VNC", 1, this);
                }

            }
        }
        #endregion
        #region WinSCP

        /// <summary>
        /// Targets the machine name as well, with the stored user name, the decrypted password and
        /// the configured WinSCP path.
        /// </summary>
        public void StartWinSCP(List<String> SelectedMachines)
        {
            using (CLogTrace.FunctionEntry())
            {
                Cynotor.Ng.Zennetra.Session.SessionList lSessionList = new Cynotor.Ng.Zennetra.Session.SessionList();

                foreach (String machine in SelectedMachines)
                {
                    ZENNETRA.Data.MachineFolder.Machine m = ZENNETRA.Data.MachineFolder.Instance.Machines.FirstOrDefault(x => x.Name == machine);

                    Cynotor.Ng.Zennetra.Session.WinSCP lWinSCP = new Cynotor.Ng.Zennetra.Session.WinSCP(m.Name, this);
                    lWinSCP.NameOrIpAddress = m.Name;
                    lWinSCP.username = m.UserName;

                    if (!String.IsNullOrEmpty(m.Password))
                        lWinSCP.password = CSBase.Crypto.QDecryptAES(m.Password);
                    else
                        lWinSCP.password = m.Password;

                    lWinSCP.winscplocation = ZENNETRA.Data.ZENNETRAOptions.GUIOptions.WinSCPPath;
                    lSessionList.Add(lWinSCP);

                    lSessionList.start("WinSCP", 1, this);

                    

                }

            }
        }
        #endregion
        #region GSI

        public void StartGSI(List<String> SelectedMachines)
        {

            using (CLogTrace.FunctionEntry())
            {


                Cynotor.Ng.Zennetra.Session.SessionList lSessionList = new Cynotor.Ng.Zennetra.Session.SessionList();

                foreach (String machine in SelectedMachines)
                {
                    ZENNETRA.Data.MachineFolder.Machine m = ZENNETRA.Data.MachineFolder.Instance.Machines.FirstOrDefault(x => x.Name == machine);

                    // Built without the owner argument the other session types take, and only the
                    // name is set.
                    Cynotor.Ng.Zennetra.Session.GSI lGSI = new Cynotor.Ng.Zennetra.Session.GSI
                    {
                        //windows doesnt like the address here
                        NameOrIpAddress = m.Name
                    };

                    lSessionList.Add(lGSI);

                    lSessionList.start("GSI", 1, this);

                }
            }
        }

        #endregion
        #region UnmapDrive

        /// <summary>
        /// The first constructor argument is null here, where other sessions receive the machine
        /// name; the name is set on NameOrIpAddress instead.
        /// </summary>
        public void StartUnmapDrive(List<String> Machines)
        {
            using (CLogTrace.FunctionEntry())
            {
                Cynotor.Ng.Zennetra.Session.SessionList lSessionList = new Cynotor.Ng.Zennetra.Session.SessionList();

                foreach (String machine in Machines)
                {
                    ZENNETRA.Data.MachineFolder.Machine m = ZENNETRA.Data.MachineFolder.Instance.Machines.FirstOrDefault(x => x.Name == machine);

                    Cynotor.Ng.Zennetra.Session.UnmapDrive lUnmapDrive = new Cynotor.Ng.Zennetra.Session.UnmapDrive(null,this);
                    lUnmapDrive.NameOrIpAddress = m.Name;
                    lSessionList.Add(lUnmapDrive);

                }
                // A single start call after the loop covers all machines.
                lSessionList.start("UnmapDrive", 1, this);
            }
        }

        #endregion
        #region EventLogGuard

        /// <summary>
        /// Each guard gets both the name and the address, plus the stored user name and decrypted
        /// password; all share the constructor label "EventLogGuard".
        /// </summary>
        public void StartEventLogGuard(List<String> Machines)
        {
            using (CLogTrace.FunctionEntry())
            {
                Cynotor.Ng.Zennetra.Session.SessionList lSessionList = new Cynotor.Ng.Zennetra.Session.SessionList();

                foreach (String machine in Machines)
                {
                    ZENNETRA.Data.MachineFolder.Machine m = Data.MachineFolder.Instance.Machines.FirstOrDefault(x => x.Name == machine);

                    Cynotor.Ng.Zennetra.Session.EventLogGuard lEventLogGuard = new Cynotor.Ng.Zennetra.Session.EventLogGuard(
                        "EventLogGuard",
                        this);
                    lEventLogGuard.NameOrIpAddress = m.Name;

                    if (!String.IsNullOrEmpty(m.Password))
                        lEventLogGuard.Password = CSBase.Crypto.QDecryptAES(m.Password);
                    else
                        lEventLogGuard.Password = m.Password;

                    lEventLogGuard.IpAddress = m.Address;
                    lEventLogGuard.UserName = m.UserName;

                    lSessionList.Add(lEventLogGuard);
                }
                // Unlike the other methods, the second start argument is the machine count, for
                // example 3 when three names are selected.
                lSessionList.start("EventLogGuard", Machines.Count, this);
            }
        }
        #endregion

        #region ISSH
        void ISSH.Error(object ClientReference, string error)
        {
            using (CLogTrace.FunctionEntry())
            {
                _iZENNETRASession.IIFMSession_Error(ClientReference, error);
            }
        }

        #endregion
        #region IUnmapDrive
        /// <summary>
        /// Each successful unmap is reported as done with the reference the session passed in.
        /// </summary>
        void IUnmapDrive.Success(object ClientReference)
        {
            using (CLogTrace.FunctionEntry())
            {
                _iZENNETRASession.IIFMSession_Done(ClientReference);
            }
        }
        #endregion
        #region IFinish
        /// <summary>
        /// Reports done with the stored _ClientReference, ignoring the reference passed in.
        /// </summary>
        void ISessionList.Finished(object ClientReference)
        {
            using (CLogTrace.FunctionEntry())
            {
                _iZENNETRASession.IIFMSession_Done(_ClientReference);
            }
        }
        /// <summary>
        /// Reports each guard's success as done with its own reference, as IUnmapDrive.Success
        /// does.
        /// </summary>
        void IEventLogGuard.Success(object ClientReference)
        {
            using (CLogTrace.FunctionEntry())
            {
                _iZENNETRASession.IIFMSession_Done(ClientReference);
            }
        }
        #endregion
        #region IVNC

        /// <summary>
        /// Forwards the error text unchanged with the reference the VNC session passed in.
        /// </summary>
        void IVNC.Error(object ClientReference, string error)
        {
            using (CLogTrace.FunctionEntry())
            {

                _iZENNETRASession.IIFMSession_Error(ClientReference, error);
            }
        }



        #endregion

        #region IWinSCP

        /// <summary>
        /// Forwards WinSCP errors unchanged, as the VNC, SSH and PowerShell callbacks do.
        /// </summary>
        void IWinSCP.Error(Object ClientReference, String error)
        {
            using (CLogTrace.FunctionEntry())
            {

                _iZENNETRASession.IIFMSession_Error(ClientReference, error);
            }
        }
        #endregion




    }
}
