/*
 * Settings that a VTP client reads and writes: ordinary and emergency proxy lists, option strings,
 * time and position values, and the device id.
 */
using System;
using System.Collections.Generic;

using Cynotor.Ng.Connections.Http.Client.Post;
using Cynotor.Ng.Connections.Http.Client.Get;

using System.Net.Sockets;



namespace Cynotor.Ng.Connections.Vtp
{
    public interface ISettings 
    {
        List<Cynotor.Ng.Connections.Vtp.proxy.VtpSettings.Proxy> GetEmergencyProxies();
        void SetEmergencyProxies(List<Cynotor.Ng.Connections.Vtp.proxy.VtpSettings.Proxy> emergencyProxies);

        List<Cynotor.Ng.Connections.Vtp.proxy.VtpSettings.Proxy> GetProxies();
        void SetProxies(List<Cynotor.Ng.Connections.Vtp.proxy.VtpSettings.Proxy> proxies);

        Dictionary<String, String> GetOptions();
        void SetOptions(Dictionary<String, String> dtOptions);

        /// <summary>
        /// ResetSearchPositionTime is the setter paired with GetSearchPositionTime.
        /// </summary>
        long GetSearchPositionTime();
        void ResetSearchPositionTime(long time);

        int GetTimedStartPosition();
        void SetTimedStartPosition(int position);

        long GetTimedStartTime();
        void SetTimedStartTime(long time);           

        int GetPosition();
        void SetPosition(int index);            

        /// <summary>
        /// GetTime and GetDeviceId have no setters here, so these values come only from the
        /// implementation.
        /// </summary>
        long GetTime();

        String GetDeviceId();
    }
}
