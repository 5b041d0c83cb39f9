/*
 * Listens for a Bluetooth profile proxy to connect. When it does, it writes the names of all
 * bonded devices to one console line and calls the A2DP "connect" method on that proxy through
 * reflection. A disconnect does nothing.
 */
using System.Collections.Generic;
using Android.Bluetooth;
using Android.Runtime;
using Java.Interop;
using Java.Lang;

namespace Tallelio.Droid
{
    internal class BtListener : Java.Lang.Object, IBluetoothProfileServiceListener
    {
        MainActivity mainActivity;
        public BtListener(MainActivity mainActivity)
        {
            this.mainActivity = mainActivity;
        }
        public void OnServiceConnected([GeneratedEnum] Android.Bluetooth.ProfileType profile, IBluetoothProfile proxy)
        {
            string names = "";
            BluetoothDevice device = null;
            ICollection<BluetoothDevice> bondedDevices = BluetoothAdapter.DefaultAdapter.BondedDevices;
            if(bondedDevices !=null)
            {
                // Names are joined with no separator, so devices named "A" and "B" log as "AB".
                foreach (BluetoothDevice dev in bondedDevices)
                {
                    names += dev.Name;
                    device = dev;
                }
            }

            // The "connect" method is found by reflection on the BluetoothA2dp Java class, taking
            // one BluetoothDevice argument. It is then invoked on the proxy cast to a Java object.
            var methodConnect = Java.Lang.Class.FromType(typeof(BluetoothA2dp)).GetDeclaredMethod("connect", Java.Lang.Class.FromType(typeof(BluetoothDevice)));

            var ok = methodConnect.Invoke((Java.Lang.Object)proxy, device);
            // If there are no bonded devices, or the collection is null, the log shows "Nenhum"
            // instead of an empty name list.
            if(string.IsNullOrEmpty(names))
            {
                names = "Nenhum";
            }
            System.Console.WriteLine("Devices Bluetooth: " + names);
        }

        public void OnServiceDisconnected([GeneratedEnum] Android.Bluetooth.ProfileType profile)
        {
           
        }
    }
}
