/*
 * Declares the network service. Each of its three address and interface queries throws
 * NotSupportedException; only ServiceName returns a value.
 */
using System;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class NetworkService : INetworkService
    {
        public string ServiceName => "NetworkService";

        public  string GetIPv4Address(string networkInterface)
        {
            throw new NotSupportedException();
        }

        public  string GetPrimaryIPv4Address()
        {
            throw new NotSupportedException();
        }

        public  string GetPrimaryNetworkInterface()
        {
            throw new NotSupportedException();
        }


    }
}
