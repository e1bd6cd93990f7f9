/*
 * Chooses the next proxy to try from the normal proxy list. It works through the list in windows
 * of groupSize entries and only moves to the next window once slowdownTimeSec have passed since
 * the current one was entered. The window start, the offset within it and the timestamps are
 * mirrored into ISettings, so a search resumes after a restart. getProxy is called once per
 * attempt. proxyAppearsUsable anchors the window on the proxy that worked. savePasResponse takes
 * new lists, options and DNS entries from a server response and, through readAndCompare, restarts
 * the search when the proxy list changed. Times from ISettings are divided by 1000 and compared
 * against limits in seconds.
 */
using System.Collections.Generic;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Connections.Vtp.messages;
using Cynotor.Ng.Connections.Vtp.Private;
using System;

namespace Cynotor.Ng.Connections.Vtp.proxy
{
    public class ProxySelection
    {
        public bool TimeLimited { get; private set; }
        public VtpSettings VtpSettings { get; private set; }
        /// <summary>
        /// Number of proxies tried per window, taken from option Proxy_GroupSize. It falls back to
        /// 2 when the option is missing, not an integer, -1, or not positive.
        /// </summary>
        private int groupSize = 2;
        private const string KEY_DNS = "VTP_DNS";
        private const string KEY_SETTINGS = "VTP_Settings";
        /// <summary>
        /// Default wait of 14400 seconds, or four hours, before the window may move to the next
        /// group.
        /// </summary>
        private const int PROXY_SLOWDOWN_TIME_SEC = 14400;
        private const int PROXY_GROUP_SIZE = 2;
        /// <summary>
        /// Default number of seconds between getProxy calls after which the search restarts at the
        /// window's first proxy.
        /// </summary>
        private const int PROXY_RESET_SEARCH_POSITION_TIMEOUT_SEC = 120;
        /// <summary>
        /// List index of the last normal proxy reported usable, or 0 after an emergency proxy;
        /// getFailedProxies reads it.
        /// </summary>
        private int connectedPosition;
        /// <summary>
        /// Time the current window was entered; the slowdown wait is measured from it.
        /// </summary>
        private long timedStartTime;
        /// <summary>
        /// Index in lNormalProxies of the first proxy in the current window.
        /// </summary>
        private int timedStartPosition;
        /// <summary>
        /// Offset within the window of the proxy the next getProxy call will pick.
        /// </summary>
        private int selectPosition;
        private int slowdownTimeSec = 14400;
        private bool emergencyConnected;
        /// <summary>
        /// Time of the previous getProxy call, used to detect a pause long enough to restart the
        /// window.
        /// </summary>
        private long resetSearchPositionTime;
        private int resetSearchPositionTimeoutSec = PROXY_RESET_SEARCH_POSITION_TIMEOUT_SEC;
        private ISettings iSetting;

        // ================================================================================
        public ProxySelection(ISettings iSetting)
        {
            // Loads the stored proxies, options and search state from ISettings. A stored -1 marks
            // a value never saved, so the window is entered now at index 0 and the reset time
            // becomes 0.
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                VtpSettings = new VtpSettings();
                this.iSetting = iSetting;
                TimeLimited = false;
                List<VtpSettings.Proxy> proxies = null;
                Dictionary<string, string> options = null;

                proxies = iSetting.GetProxies();
                if (proxies != null)
                {
                    foreach (VtpSettings.Proxy item in proxies)
                    {
                        VtpSettings.lNormalProxies.Add(item);
                    }
                }
                options = iSetting.GetOptions();

                if (options != null)
                {
                    // A new dictionary is made only when there is none or when the stored options
                    // outnumber the existing entries; otherwise the stored entries are added to
                    // the existing dictionary.
                    if ((VtpSettings.lOptions == null || options.Count > VtpSettings.lOptions.Count))
                    {
                        VtpSettings.lOptions = new Dictionary<string, string>();
                    }
                    foreach (string key in options.Keys)
                    {
                        string value = options[key];
                        VtpSettings.lOptions.Add(key, value);
                    }
                }
                // For a missing key getClientSetting answers "-1", which the parse helpers below
                // turn into the built-in default.
                string v1 = getClientSetting("Proxy_GroupSize");
                groupSize = parseGroupSize(v1);
                string v2 = getClientSetting("Proxy_SlowDownTimeSeconds");
                slowdownTimeSec = parseClientSetting(v2, PROXY_SLOWDOWN_TIME_SEC);
                string v3 = getClientSetting("Proxy_ResetSearchPositionTimeoutSeconds");
                resetSearchPositionTimeoutSec = parseClientSetting(v3, PROXY_RESET_SEARCH_POSITION_TIMEOUT_SEC);
                timedStartTime = iSetting.GetTimedStartTime();
                if (timedStartTime == -1)
                {
                    timedStartTime = iSetting.GetTime();
                }
                int v4 = iSetting.GetTimedStartPosition();
                timedStartPosition = v4 > -1 ? v4 : 0;
                resetSearchPositionTime = iSetting.GetSearchPositionTime();
                if (resetSearchPositionTime == -1)
                {
                    resetSearchPositionTime = 0;
                }
            }
        }

        /// <summary>
        /// Returns the integer in value, or defaultValue when value is null, not an integer, or
        /// exactly -1. For example, "30" gives 30, while "abc" or "-1" gives the default.
        /// </summary>
        private static int parseClientSetting(string value, int defaultValue)
        {
            int parsed;
            if (value == null || !int.TryParse(value, out parsed) || parsed == -1)
            {
                return defaultValue;
            }
            return parsed;
        }

        /// <summary>
        /// Same as parseClientSetting, but zero and negative sizes also give the default, so a
        /// window always holds at least one proxy. For example, "0" or "-3" gives 2.
        /// </summary>
        private static int parseGroupSize(string value)
        {
            int size = parseClientSetting(value, PROXY_GROUP_SIZE);
            return size > 0 ? size : PROXY_GROUP_SIZE;
        }

        /// <summary>
        /// Writes the current options and normal proxy list back to ISettings.
        /// </summary>
        public void persistSettings()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                iSetting.SetOptions(VtpSettings.lOptions);
                iSetting.SetProxies(VtpSettings.lNormalProxies);
            }
        }

        /// <summary>
        /// Restarts at the first proxy of the current window without moving the window or its start
        /// time.
        /// </summary>
        public void proxySearchReset()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                selectPosition = 0;
            }
        }

        /// <summary>
        /// Returns the proxy at timedStartPosition + selectPosition and advances selectPosition.
        /// With groupSize 2 and the window at 0, the first two calls return indexes 0 and 1. A
        /// third call selects index 2; if the slowdown has not elapsed it returns null with
        /// TimeLimited set, otherwise it moves the window to 2 and returns index 2. The call after
        /// a move returns index 2 again as the new window's first entry.
        /// </summary>
        public VtpSettings.Proxy getProxy()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                TimeLimited = false;

                VtpSettings.Proxy proxySelected = null;
                // Only an empty list ends here. TimeLimited stays false, so StateIdle falls back
                // to emergency proxies.
                if (VtpSettings != null && VtpSettings.lNormalProxies != null && VtpSettings.lNormalProxies.Count == 0)
                {
                    cynotor.ng.logtrace.Log("No known proxies");
                    return null;
                }
                long currentTime = iSetting.GetTime();
                cynotor.ng.logtrace.FwTrace(Activity.Vtp, "CurrentTime             = {0}", currentTime);
                cynotor.ng.logtrace.FwTrace(Activity.Vtp, "ResetSearchPositionTime = {0}", resetSearchPositionTime);

                // A pause of at least resetSearchPositionTimeoutSec, 120 by default, since the
                // previous call restarts at the window's first proxy. A stored 0 makes the first
                // call qualify whenever the current time exceeds the timeout.
                if (((currentTime - resetSearchPositionTime) / 1000) >= resetSearchPositionTimeoutSec)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Vtp, "ResetSearchPositionTimeout. Too much time has passed since the previous attempt. Reset to SelectPosition 0.");
                    selectPosition = 0;
                }

                // Stored on every call, so the pause is measured from the latest attempt, also
                // across restarts.
                resetSearchPositionTime = currentTime;
                iSetting.ResetSearchPositionTime(resetSearchPositionTime);

                // A slot past the end of the list leaves proxySelected null but still counts
                // toward the window.
                if (VtpSettings.lNormalProxies != null && timedStartPosition + selectPosition < VtpSettings.lNormalProxies.Count)
                {
                    proxySelected = VtpSettings.lNormalProxies[timedStartPosition + selectPosition];
                    cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Selected Proxy: {0}", proxySelected.toString());
                }
                else
                {
                    cynotor.ng.logtrace.Log("No proxy selected because we are at the end of the list");
                }

                selectPosition++;

                cynotor.ng.logtrace.FwTrace(Activity.Vtp, "SelectPosition: {0}; TimedStartPosition: {1}; GroupSize: {2};", selectPosition, timedStartPosition, groupSize);

                // After the increment, selectPosition runs 1..groupSize for slots inside the
                // window, so the slot just used is included.
                if (selectPosition <= groupSize)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Selection is OK");
                    return proxySelected;
                }
                // Window exhausted. The next group may only be entered once slowdownTimeSec have
                // passed since this window began; until then TimeLimited tells StateIdle to wait
                // instead of using emergency proxies.
                if ((currentTime - timedStartTime) / 1000 < slowdownTimeSec)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Reached TimedStartPosition but we have to wait to enter this area (Elapsed: {0}sec Waittime: {1}sec)", (currentTime - timedStartTime) / 1000, slowdownTimeSec);
                    selectPosition = 0;
                    TimeLimited = true;
                    return null;
                }
                cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Enough time has passed. Enter the new group of proxies");
                selectPosition = 0;
                timedStartTime = currentTime;
                // Moves ahead by one group, clamped to the list length. For example, with 4
                // proxies, group size 2 and start 2, the start becomes 4, after which every slot
                // lies past the end.
                timedStartPosition += groupSize;
                if (VtpSettings.lNormalProxies != null)
                {
                    timedStartPosition = Math.Min(timedStartPosition, VtpSettings.lNormalProxies.Count);
                }
                else
                {
                    timedStartPosition = Math.Min(timedStartPosition, 0);
                }
                iSetting.SetTimedStartTime(timedStartTime);
                iSetting.SetTimedStartPosition(timedStartPosition);

                // With selectPosition just reset to 0, this branch is taken for a null list.
                if (VtpSettings.lNormalProxies == null || selectPosition > VtpSettings.lNormalProxies.Count)
                {
                    cynotor.ng.logtrace.Log("We're at the end of the proxy list and none of them appear to be working");
                    return null;
                }
                // The proxy chosen before the window moved is returned, so a move still yields an
                // attempt in this call.
                if (proxySelected == null)
                {
                    cynotor.ng.logtrace.Log("No valid proxy found");
                    return null;
                }
                else
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Return proxy at {0} with servicename {1}", IpAddress.IntToString(proxySelected.Address), proxySelected.ServiceName);
                }
                return proxySelected;
            }
        }

        // ================================================================================
        public string getClientSetting(string key)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                if (VtpSettings != null && VtpSettings.lOptions != null && VtpSettings.lOptions.ContainsKey(key))
                {
                    return VtpSettings.lOptions[key];
                }
                else
                {
                    return "-1";
                }
            }
        }

        // ================================================================================
        public VtpSettings.Dns getDnsRecord(string host)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                if (VtpSettings != null && VtpSettings.lDns != null)
                {
                    for (int i = 0; i < VtpSettings.lDns.Count; i++)
                    {
                        if (VtpSettings.lDns[i].Name.Equals(host.ToLower()))
                        {
                            return VtpSettings.lDns[i];
                        }
                    }
                }
                return null;
            }
        }

        // ================================================================================
        public void proxyAppearsUsable(VtpSettings.Proxy proxy)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                if (proxy.Emergency)
                {
                    emergencyConnected = true;
                    connectedPosition = 0;
                }
                else
                {
                    emergencyConnected = false;
                    // For example, with the window at 2 and two proxies taken, the index is 2 + 2
                    // - 1 = 3. That lies in group [2,3], so the window stays at 2 with a fresh
                    // start time.
                    connectedPosition = timedStartPosition + selectPosition - 1;
                    for (int i = 0; i < VtpSettings.lNormalProxies.Count; i += groupSize)
                    {
                        // The window moves to the start of the group that holds the proxy's
                        // index in the list.
                        if (connectedPosition >= i && connectedPosition < (i + groupSize))
                        {
                            timedStartPosition = i;
                            timedStartTime = iSetting.GetTime();
                            break;
                        }
                    }
                    selectPosition = 0;
                    iSetting.SetTimedStartTime(timedStartTime);
                    iSetting.SetTimedStartPosition(timedStartPosition);
                }
            }
        }

        // ================================================================================
        public void savePasResponse(PasClientMessage message)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                if (!message.ieMessageType.Present)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Missing IE: MessageType. Will not save response.");
                    return;
                }
                if (message.ieMessageType.m_eMessageType.Value != PasClientMessage.MessageType.EMessageType.PasInfoResponse)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Invalid MessageType. Cannot save response.");
                    return;
                }

                bool  updateClientSettings = false;
                VtpSettings vtpSettingsNew = new VtpSettings();

                // parse proxies
                if (message.ieProxyList.Present)
                {
                    updateClientSettings = true;
                    vtpSettingsNew.lNormalProxies.Clear();
                    for (int i = 0; i < message.ieProxyList.Count; i++)
                    {
                        uint address = IpAddress.StringToInt(message.ieProxyList[i].Address.Value);
                        cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Supplied a proxy at [{0}] with service name [{1}]", message.ieProxyList[i].Address.Value, message.ieProxyList[i].ServiceName.Value);
                        VtpSettings.Proxy proxy = new VtpSettings.Proxy();
                        proxy.Emergency = false;
                        proxy.Address = address;
                        proxy.ServiceName = message.ieProxyList[i].ServiceName.Value;
                        vtpSettingsNew.lNormalProxies.Add(proxy);
                    }
                }
                // Because the flag is set inside the loop, only a non-empty emergency list marks
                // the settings as updated.
                if (message.ieEmergencyList.Present)
                {
                    vtpSettingsNew.lEmergencyProxies.Clear();
                    for (int i = 0; i < message.ieEmergencyList.Count; i++)
                    {
                        updateClientSettings = true;
                        uint address = IpAddress.StringToInt(message.ieEmergencyList[i].Address.Value);
                        cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Supplied an emergency proxy at [{0}] with service name [{1}]", message.ieEmergencyList[i].Address.Value, message.ieEmergencyList[i].ServiceName.Value);

                        VtpSettings.Proxy proxy = new VtpSettings.Proxy();
                        proxy.Emergency = true;
                        proxy.Address = address;
                        proxy.ServiceName = message.ieEmergencyList[i].ServiceName.Value;
                        vtpSettingsNew.lEmergencyProxies.Add(proxy);
                    }
                }
                if (message.ieDnsResponse.Present)
                {
                    for (int i = 0; i < message.ieDnsResponse.Count; i++)
                    {
                        cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Supplied DNS name [{0}]", message.ieDnsResponse[i].Name.Value);
                        new DnsRecord(message.ieDnsResponse[i].Name.Value, iSetting);
                        // All existing entries for this name are removed even if none of the new
                        // addresses pass the checks below.
                        VtpSettings.lDns.RemoveAll(dns => dns.Name == message.ieDnsResponse[i].Name.Value);

                        foreach (PasClientMessage.CDnsResponse.Address address in message.ieDnsResponse[i].Addresses)
                        {
                            // An address is kept only if the high byte of its converted value is
                            // non-zero, its low byte is 1..223, and its port is 1..65534. For
                            // example, value 0x0A000005 with port 443 passes, but a low byte of 0
                            // or port 65535 fails.
                            bool updateAllowed = true;
                            uint ip = IpAddress.StringToInt(address.IpAddress.Value);
                            int networkHost = (int)((ip & 0xff000000) >> 24); //first octet
                            int network = (int)((ip & 0xff)); //fourth octet
                            if ((network <= 0 || network >= 224) || networkHost == 0) // network must be between 1 and 223 (0 or 255 mean broadcast!) and network host may not be zero
                            {
                                cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Supplied address '{0}' for DNS name '{1}'. Invalid, do not update.", address.IpAddress.Value, message.ieDnsResponse[i].Name.Value);
                                updateAllowed = false;
                            }
                            if (address.Port.Value <= 0 || address.Port.Value >= 65535)
                            {
                                cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Supplied port '{0}' for DNS name '{1}'. Invalid, do not update.", address.Port.Value, message.ieDnsResponse[i].Name.Value);
                                updateAllowed = false;
                            }
                            if (updateAllowed)
                            {
                                cynotor.ng.logtrace.FwTrace(Activity.Vtp, "  {0}:{1}", address.IpAddress.Value, address.Port.Value);
                                VtpSettings.lDns.Add(new VtpSettings.Dns(message.ieDnsResponse[i].Name.Value,
                                    new VtpSettings.Dns.EndPoint(ip, (uint)address.Port.Value)));
                            }
                        }
                    }
                }
                if (message.ieOptionsList.Present)
                {
                    updateClientSettings = true;
                    vtpSettingsNew.lOptions.Clear();
                    for (int i = 0; i < message.ieOptionsList.Count; i++)
                    {
                        cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Supplied option: {0} = {1}", message.ieOptionsList[i].Name.Value, message.ieOptionsList[i].Value.Value);
                        vtpSettingsNew.lOptions.Add(message.ieOptionsList[i].Name.Value, message.ieOptionsList[i].Value.Value);
                    }
                }

                // A response carrying only DNS data stops here after updating lDns.
                if (updateClientSettings)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Settings: {0}", vtpSettingsNew.ToString());
                    if (vtpSettingsNew.lEmergencyProxies != null && vtpSettingsNew.lEmergencyProxies.Count > 0)
                    {
                        iSetting.SetEmergencyProxies(vtpSettingsNew.lEmergencyProxies);
                    }
                    if (vtpSettingsNew.lNormalProxies != null && vtpSettingsNew.lNormalProxies.Count > 0)
                    {
                        iSetting.SetProxies(vtpSettingsNew.lNormalProxies);
                    }
                    if (vtpSettingsNew.lOptions != null && vtpSettingsNew.lOptions.Count > 0)
                    {
                        iSetting.SetOptions(vtpSettingsNew.lOptions);
                    }
                    // Passing true means a changed proxy list restarts the search at the first
                    // group.
                    readAndCompare(true, vtpSettingsNew);
                }
            }
        }

        // ================================================================================
        private void readAndCompare(bool resetSearchWhenNew, VtpSettings newSettings)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                cynotor.ng.logtrace.FwTrace(Activity.Vtp, "ResetSearchWhenNew = {0}", resetSearchWhenNew);
                bool isEqual = true;

                if (newSettings.lNormalProxies.Count == VtpSettings.lNormalProxies.Count)
                {
                    for (int i = 0; i < VtpSettings.lNormalProxies.Count; i++)
                    {
                        VtpSettings.Proxy newProxy = newSettings.lNormalProxies[i];
                        VtpSettings.Proxy existingProxy = VtpSettings.lNormalProxies[i];

                        // compare addresses
                        if (newProxy.Address != existingProxy.Address || !newProxy.ServiceName.Equals(existingProxy.ServiceName))
                        {
                            isEqual = false;
                            cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Proxy list is updated");
                            break;
                        }
                    }
                }
                else
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Proxy list is updated (size is different)");
                    isEqual = false;
                }
                if (!isEqual && newSettings.lNormalProxies.Count > 0)
                {
                    if (resetSearchWhenNew)
                    {
                        timedStartPosition = 0;
                        // With a start time of 0, the wait before the next group is measured from
                        // time 0.
                        timedStartTime = 0;
                        selectPosition = 0;
                        iSetting.SetTimedStartTime(timedStartTime);
                        iSetting.SetTimedStartPosition(timedStartPosition);
                        cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Reset timedStartPos to 0. New total proxies: {0}", newSettings.lNormalProxies.Count);
                    }
                    cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Using new proxy list for next request");
                    // The DNS entries are copied over because the new settings object was built
                    // without them.
                    newSettings.lDns = VtpSettings.lDns;
                    VtpSettings = newSettings;
                }

                groupSize = parseGroupSize(getClientSetting("Proxy_GroupSize"));

                slowdownTimeSec = parseClientSetting(getClientSetting("Proxy_SlowDownTimeSeconds"), PROXY_SLOWDOWN_TIME_SEC);
            }
        }

        // ================================================================================
        public List<VtpSettings.Proxy> getFailedProxies()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                List<VtpSettings.Proxy> failedProxies = new List<VtpSettings.Proxy>();
                int cnt = 0;
                if (connectedPosition >= groupSize)
                {
                    cnt = groupSize;
                }
                else
                    if (emergencyConnected)
                    {
                        if (VtpSettings.lNormalProxies != null)
                        {
                            cnt = Math.Min(timedStartPosition, VtpSettings.lNormalProxies.Count);
                        }
                        else
                        {
                            cnt = timedStartPosition;
                        }
                    }
                for (int i = 0; i < cnt; i++)
                {
                    if (VtpSettings.lNormalProxies != null)
                    {
                        failedProxies.Add(VtpSettings.lNormalProxies[i]);
                    }
                }
                return failedProxies;
            }
        }
    }
}
