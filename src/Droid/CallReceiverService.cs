/*
 * Runs as a foreground service that keeps SIP registration with the exchange alive through
 * PortSipManager. OnStartCommand builds a persistent notification whose tap target depends on the
 * static ReceivingCall and Calling flags, promotes the service to the foreground, tries to
 * register at once and starts a 20 s retry timer. TryRegister uses the static
 * PortSipManager.Registering as a guard so at most one registration thread is started. The
 * RegisterSuccess and RegisterFailed handlers attached in OnBind clear that guard and hold or
 * release a partial wake lock. OnDestroy broadcasts an intent, stops the timer, detaches those
 * handlers, releases the wake lock and removes the notification.
 */
using Android.App;
using Android.Content;
using Android.Database;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Util;
using Java.Lang;
using Java.Util;
using Java.Util.Concurrent;
using Tallelio.Droid.Services;
using Tallelio.Shared;
using Plugin.Settings.Abstractions;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using AlertDialog = Android.App.AlertDialog;
using Console = System.Console;

namespace Tallelio.Droid
{
    [Service]
    public class CallReceiverService : Service
    {
        public static NotificationManager mNotificationManager;

        /// <summary>
        /// Partial wake lock created on first need in keepCpuRun; null until then.
        /// </summary>
        protected PowerManager.WakeLock mCpuLock;
        /// <summary>
        /// Static, so startTimer can see a timer from an earlier start command and avoid creating a
        /// second one.
        /// </summary>
        public static System.Timers.Timer timer;
        private long oldTime;
        /// <summary>
        /// Increased on every tick; used only in the log line.
        /// </summary>
        public int counter = 0;
        EventHandler registerSuccess, registerFailed;
        static readonly object registerLock = new object();

        /// <summary>
        /// Returns null, so clients get no binding interface. Its only effect is to attach the
        /// handlers that reset Registering, so TryRegister can try again, and switch the wake lock.
        /// </summary>
        public override Android.OS.IBinder OnBind(Intent intent)
        {
            PortSipManager.Instance.engineListeners.RegisterSuccess += registerSuccess = (object sender, EventArgs e) =>
            {
                PortSipManager.Registering = false;
                keepCpuRun(true);
            };

            PortSipManager.Instance.engineListeners.RegisterFailed += registerFailed = (object sender, EventArgs e) =>
            {
                PortSipManager.Registering = false;
                keepCpuRun(false);
            };

            return null;
        }
        /// <summary>
        /// Notify and StartForeground both use this id, so they show a single notification.
        /// </summary>
        public static int SERVICE_ID = 1337;
        public static string Info = "O serviço do TalleLio está em execução";
        public static string Title = "TalleLio";

        /// <summary>
        /// Read by OnStartCommand to pick the notification's tap target. ReceivingCall is cleared
        /// there once used; Calling is not.
        /// </summary>
        public static bool ReceivingCall = false;
        public static bool Calling = false;
        public static bool ServiceRunning = false;

        [return: Android.Runtime.GeneratedEnumAttribute]
        public override StartCommandResult OnStartCommand(Intent intent, [Android.Runtime.GeneratedEnumAttribute] StartCommandFlags flags, int startId)
        {
            try
            {
                ServiceRunning = true;
                mNotificationManager = (NotificationManager)GetSystemService(NotificationService);

                PendingIntent pendingIntent;

                // An incoming call wins over an ongoing call, and otherwise the main screen opens.
                // SingleTop reuses an activity already on top instead of stacking a new one.
                if (ReceivingCall)
                {
                    ReceivingCall = false;
                    var callActivity = new Intent(this, typeof(CallIncomingActivity));
                    callActivity.SetFlags(ActivityFlags.SingleTop);
                    pendingIntent = PendingIntent.GetActivity(this, 0, callActivity, 0);
                }
                else if (Calling)
                {
                    var callActivity = new Intent(this, typeof(CallActivity));
                    callActivity.SetFlags(ActivityFlags.SingleTop);
                    pendingIntent = PendingIntent.GetActivity(this, 0, callActivity, 0);
                }
                else
                {
                    var notificationIntent = new Intent(this, typeof(MainActivity));
                    notificationIntent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop);
                    pendingIntent = PendingIntent.GetActivity(this, 0, notificationIntent, 0);
                }

                // The channel id must match the channel created below for API 26+.
                var builder = new NotificationCompat.Builder(this, "notifytallelio_001");
                builder.SetSmallIcon(Resource.Drawable.ic_stat_logo);

                builder.SetContentTitle(Title);
                builder.SetContentText(Info);
                builder.SetContentIntent(pendingIntent);
                builder.SetAutoCancel(true);
                var notification = builder.Build();
                // NoClear keeps a swipe from removing the notification, even though AutoCancel is
                // set.
                notification.Flags |= NotificationFlags.NoClear;
                // Notification channels exist only from API 26, so older versions skip this.
                if ((int)Build.VERSION.SdkInt >= 26)
                {
                    var notificationChannel = new Android.App.NotificationChannel("notifytallelio_001", Title, Android.App.NotificationImportance.Default);
                    mNotificationManager.CreateNotificationChannel(notificationChannel);
                }

                mNotificationManager.Notify(SERVICE_ID, notification);

                StartForeground(SERVICE_ID, notification);

                // Registers at once instead of waiting 20 s for the first timer tick.
                TryRegister();
                startTimer();
            }
            catch (System.Exception e)
            {
                // Any failure is only logged; the method still returns NotSticky.
                Console.WriteLine("Error:: " + e.Message);
            }

            // NotSticky: if the system kills the service, it is not recreated unless new start
            // intents are pending.
            return StartCommandResult.NotSticky;
        }

        public override void OnDestroy()
        {
            Log.Info("EXIT", "ondestroy!");
            // Sends a broadcast with this action before the service is torn down.
            var broadcastIntent = new Intent("Tallelio.Droid.Services.RestartServiceReceiver");
            SendBroadcast(broadcastIntent);

            stoptimertask();
            PortSipManager.Instance.engineListeners.RegisterSuccess -= registerSuccess;
            PortSipManager.Instance.engineListeners.RegisterFailed -= registerFailed;
            keepCpuRun(false);

            // API 24 added the flags overload; older versions use the bool form.
            if ((int)Build.VERSION.SdkInt >= 24)
            {
                StopForeground(StopForegroundFlags.Remove);
            }
            else
            {
                StopForeground(true);
            }
            StopSelf();
        }

        public void startTimer()
        {
            // Repeated start commands reuse the running timer, so ticks don't stack.
            if (timer != null && timer.Enabled)
            {
                Log.Info("TALLELIO", "Timer already Running");
                return;
            }

            timer = new System.Timers.Timer();
            // 20000 ms, so registration is retried every 20 s.
            timer.Interval = 20000;
            timer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            timer.Enabled = true;
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread.
        /// </summary>
        private void OnTimedEvent(object sender, ElapsedEventArgs e)
        {
            Log.Info("in timer", "timer: " + counter++ + " Reging:" + PortSipManager.Registering.ToString() + " SIPReg:" + PortSipManager.Instance.SIPRegistered.ToString());
            TryRegister();
        }

        public void stoptimertask()
        {
            if (timer != null)
            {
                try
                {
                    timer.Stop();
                    timer.Close();
                    // Cleared so the next startTimer builds a new timer.
                    timer = null;
                }
                catch (System.Exception e)
                {
                    Console.WriteLine("Error:: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Static so it can be called without a service instance. It acts only when no registration
        /// is in progress, AuthManagerSingleton reports a connection and PortSipManager is not yet
        /// registered.
        /// </summary>
        public static void TryRegister()
        {

            lock (registerLock)
            if (!PortSipManager.Registering && AuthManagerSingleton.Instance.IsConnected())
            {
                AuthManagerSingleton.Instance.AppContext = Application.Context;
                
                if (!PortSipManager.Instance.SIPRegistered)
                {
                    // Set before the thread starts, so a timer tick during a slow registration
                    // skips. Only the handlers attached in OnBind set it back to false.
                    PortSipManager.Registering = true;
                    Console.WriteLine("Trying to register in back service - CallReceiverService");
                    // Credentials are read on the calling thread; only RegisterToServer runs on
                    // the new thread.
                    string user = AuthManagerSingleton.Instance.GetAuth(AuthManagerSingleton.Instance.ACCOUNT_USERNAME_KEY);
                    string pass = AuthManagerSingleton.Instance.GetAuth(AuthManagerSingleton.Instance.ACCOUNT_PASSWORD_KEY);
                    string ip = AuthManagerSingleton.Instance.GetAuth(AuthManagerSingleton.Instance.ACCOUNT_IP_KEY);
                    string port = AuthManagerSingleton.Instance.GetAuth(AuthManagerSingleton.Instance.ACCOUNT_PORT_KEY);
                    string ipNat = AuthManagerSingleton.Instance.GetAuth(AuthManagerSingleton.Instance.ACCOUNT_IP_NAT);
                    string portNat = AuthManagerSingleton.Instance.GetAuth(AuthManagerSingleton.Instance.ACCOUNT_PORT_NAT);

                    new System.Threading.Thread(() =>
                    {
                        PortSipManager.Instance.RegisterToServer(user, pass, ip, port, ipNat, portNat);
                    }).Start();
                }
            }
        }

        public void keepCpuRun(bool keepRun)
        {
            PowerManager pm = PowerManager.FromContext(this);

            if (keepRun)
            {
                if (mCpuLock == null)
                {
                    // Partial keeps the CPU running while the screen may turn off.
                    mCpuLock = pm.NewWakeLock(WakeLockFlags.Partial, "SipSampleCpuLock");
                    if (mCpuLock == null)
                        return;
                    // Not reference-counted, so one Release frees it however many Acquire calls
                    // ran. With the IsHeld checks, repeated success events hold it only once.
                    mCpuLock.SetReferenceCounted(false);
                }
                // Locking on the wake lock keeps the IsHeld check and the Acquire together against
                // concurrent callbacks.
                lock (mCpuLock)
                {
                    if (!mCpuLock.IsHeld)
                        mCpuLock.Acquire();
                }
            }
            else
            {
                // If the lock was never created there is nothing to release.
                if (mCpuLock != null)
                {
                    lock (mCpuLock)
                    {
                        if (mCpuLock.IsHeld)
                            mCpuLock.Release();
                    }
                }
            }
        }
    }
}
