// Stand-in for Mono.Android's Android.Net (Uri, connectivity), which is not served here.
using System;

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object, OS.IParcelable
    {
        public static Uri Parse(string uriString) => new StringUri(uriString);

        public abstract string Scheme { get; }
        public abstract string LastPathSegment { get; }

        private sealed class StringUri : Uri
        {
            private readonly string value;

            public StringUri(string value)
            {
                this.value = value;
            }

            public override string Scheme
            {
                get
                {
                    int i = value.IndexOf(':');
                    return i > 0 && value.IndexOfAny(new[] { '/', '?', '#' }, 0, i) < 0 ? value.Substring(0, i) : null;
                }
            }

            public override string LastPathSegment
            {
                get
                {
                    string path = value.Split('?', '#')[0].TrimEnd('/');
                    int i = path.LastIndexOf('/');
                    return i < 0 || path.Length == i + 1 ? null : System.Uri.UnescapeDataString(path.Substring(i + 1));
                }
            }

            public override string ToString() => value;
            public override bool Equals(object obj) => obj is StringUri u && u.value == value;
            public override int GetHashCode() => value.GetHashCode();
        }
    }

    public enum ConnectivityType
    {
        Mobile = 0,
        Wifi = 1
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public NetworkInfo(ConnectivityType type)
        {
            Type = type;
        }

        public ConnectivityType Type { get; }
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";

        /// <summary>The device's network: Wi-Fi unless the host sets another; null when there is none.</summary>
        public static ConnectivityType? Network { get; set; } = ConnectivityType.Wifi;

        /// <summary>
        /// Every ConnectivityManager reads the same static Network setting. The NetworkInfo it
        /// returns carries only the type, none of the connection state the platform's NetworkInfo
        /// reports.
        /// </summary>
        public NetworkInfo ActiveNetworkInfo => Network == null ? null : new NetworkInfo(Network.Value);
    }
}
