// Stand-in for Mono.Android's Android.Bluetooth, Android.Telecom and Android.Views.InputMethods,
// which are not served here. The stand-in device's Bluetooth adapter has the bonded devices named in
// bluetooth.json in the data folder (["Fone","Carro"]), none without it; null there is a device
// without Bluetooth (no adapter). A2DP connections are printed (BLUETOOTH A2DP connect NAME).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.Content;
using Android.Runtime;

namespace Android.Bluetooth
{
    public enum ProfileType
    {
        A2dp = 2
    }

    public interface IBluetoothProfile : IJavaObject
    {
    }

    public interface IBluetoothProfileServiceListener : IJavaObject
    {
        void OnServiceConnected([GeneratedEnum] ProfileType profile, IBluetoothProfile proxy);
        void OnServiceDisconnected([GeneratedEnum] ProfileType profile);
    }

    public sealed class BluetoothDevice : Java.Lang.Object
    {
        public string Name { get; set; }
    }

    public sealed class BluetoothA2dp : Java.Lang.Object, IBluetoothProfile
    {
        public readonly List<BluetoothDevice> ConnectedDevices = new List<BluetoothDevice>();

        /// <summary>The hidden connect(BluetoothDevice) that apps reach by reflection.</summary>
        public bool Connect(BluetoothDevice device)
        {
            if (device == null)
                return false;
            System.Console.WriteLine("BLUETOOTH A2DP connect " + device.Name);
            ConnectedDevices.Add(device);
            return true;
        }
    }

    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        private static readonly BluetoothAdapter adapter = new BluetoothAdapter();

        public static BluetoothAdapter DefaultAdapter => Names == null ? null : adapter;

        // The names in bluetooth.json: none without the file, null for a device without Bluetooth.
        private static string[] Names
        {
            get
            {
                string file = Path.Combine(Host.Device.DataDir, "bluetooth.json");
                return File.Exists(file) ? JsonSerializer.Deserialize<string[]>(File.ReadAllText(file)) : new string[0];
            }
        }

        public ICollection<BluetoothDevice> BondedDevices => Names.Select(n => new BluetoothDevice { Name = n }).ToList();

        /// <summary>Connects the listener to the profile's proxy later on the UI thread, as the system does.</summary>
        public bool GetProfileProxy(Context context, IBluetoothProfileServiceListener listener, [GeneratedEnum] ProfileType profile)
        {
            if (profile != ProfileType.A2dp)
                return false;
            Host.MainThread.Post(() => listener.OnServiceConnected(profile, new BluetoothA2dp()));
            return true;
        }
    }
}

namespace Android.Telecom
{
    public class TelecomManager : Java.Lang.Object
    {
    }
}

namespace Android.Views.InputMethods
{
    public class InputMethodManager : Java.Lang.Object
    {
    }
}
