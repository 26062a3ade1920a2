// Stand-in for the Xam.Plugin.Connectivity package (not served here): CrossConnectivity.Current
// answers from this machine's real network state and raises ConnectivityChanged when it changes.
using System;
using System.Net.NetworkInformation;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }
}

namespace Plugin.Connectivity
{
    public class CrossConnectivity
    {
        public static CrossConnectivity Current { get; } = new CrossConnectivity();

        CrossConnectivity()
        {
            NetworkChange.NetworkAvailabilityChanged += (sender, e) =>
                ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = e.IsAvailable });
        }

        public bool IsConnected => NetworkInterface.GetIsNetworkAvailable();

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }
}
