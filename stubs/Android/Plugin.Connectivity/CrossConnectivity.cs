// Stand-in for the Xamarin Connectivity plug-in (Plugin.Connectivity), which is not served here:
// as on Android, it reports the network the ConnectivityManager reports.
using System;
using System.Collections.Generic;
using Android.Net;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public enum ConnectionType
    {
        Cellular,
        WiFi,
        Desktop
    }

    public class ConnectivityTypeChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
        public IEnumerable<ConnectionType> ConnectionTypes { get; set; }
    }

    public delegate void ConnectivityTypeChangedEventHandler(object sender, ConnectivityTypeChangedEventArgs e);

    public interface IConnectivity
    {
        IEnumerable<ConnectionType> ConnectionTypes { get; }
        event ConnectivityTypeChangedEventHandler ConnectivityTypeChanged;
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        private static IConnectivity current;

        // One plug-in a process: the host's start of the app makes the next one.
        public static IConnectivity Current => current ??= new ConnectivityImplementation();

        internal static void Reset() => current = null;
    }

    public class ConnectivityImplementation : IConnectivity
    {
        // The plug-in listens to the sticky connectivity broadcast, which reaches it once as soon as it starts.
        public ConnectivityImplementation()
        {
            Android.Host.MainThread.Post(OnConnectivityChanged);
        }

        public IEnumerable<ConnectionType> ConnectionTypes
        {
            get
            {
                switch (ConnectivityManager.Network)
                {
                    case null: return new ConnectionType[0];
                    case ConnectivityType.Wifi: return new[] { ConnectionType.WiFi };
                    case ConnectivityType.Mobile: return new[] { ConnectionType.Cellular };
                    default: return new[] { ConnectionType.Desktop };
                }
            }
        }

        public event ConnectivityTypeChangedEventHandler ConnectivityTypeChanged;

        /// <summary>What the plug-in's receiver does on a connectivity broadcast: tells its listeners the network now.</summary>
        public void OnConnectivityChanged()
        {
            ConnectivityTypeChanged?.Invoke(this, new ConnectivityTypeChangedEventArgs
            {
                IsConnected = ConnectivityManager.Network != null,
                ConnectionTypes = ConnectionTypes
            });
        }
    }
}
