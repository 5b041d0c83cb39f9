// Stand-in for Mono.Android's Android.Media (audio manager, tones, ringtones), which is not served here.
// The stand-in device has no sound: tones and ringtones are printed.
using System;
using Android.Content;

namespace Android.Media
{
    public enum Stream
    {
        VoiceCall = 0,
        Dtmf = 8
    }

    public class AudioManager : Java.Lang.Object
    {
        private readonly int[] volumes = { 4, 5, 5, 11, 6, 5, 0, 0, 11 };

        public bool SpeakerphoneOn { get; set; }

        /// <summary>The device's volumes are the platform's defaults.</summary>
        public int GetStreamVolume(Stream streamType) => volumes[(int)streamType];
    }

    public enum Tone
    {
        Dtmf0 = 0,
        Dtmf1 = 1,
        Dtmf2 = 2,
        Dtmf3 = 3,
        Dtmf4 = 4,
        Dtmf5 = 5,
        Dtmf6 = 6,
        Dtmf7 = 7,
        Dtmf8 = 8,
        Dtmf9 = 9,
        DtmfS = 10,
        DtmfP = 11,
        CdmaAlertCallGuard = 93
    }

    public class ToneGenerator : Java.Lang.Object
    {
        private bool released;

        /// <summary>Generators made and not released; as on a device, the audio tracks run out at 32.</summary>
        public static int Live;

        /// <summary>
        /// In this stub only the volume range and the cap on live generators can make this fail.
        /// The stream type is ignored.
        /// </summary>
        public ToneGenerator(Stream streamType, int volume)
        {
            if (volume < 0 || volume > 100)
                throw new Java.Lang.RuntimeException("Init failed");
            if (System.Threading.Interlocked.Increment(ref Live) > 32)
            {
                System.Threading.Interlocked.Decrement(ref Live);
                throw new Java.Lang.RuntimeException("Init failed");
            }
        }

        public bool StartTone(Tone toneType, int durationMs)
        {
            if (released)
                return false;
            Console.WriteLine("TONE " + toneType + " " + durationMs + "ms");
            return true;
        }

        public void Release()
        {
            if (!released)
                System.Threading.Interlocked.Decrement(ref Live);
            released = true;
        }
    }

    public enum RingtoneType
    {
        Ringtone = 1
    }

    public class Ringtone : Java.Lang.Object
    {
        internal Ringtone(Net.Uri uri)
        {
            Uri = uri;
        }

        public Net.Uri Uri { get; }
        public bool IsPlaying { get; private set; }

        /// <summary>
        /// The title here is the URI's decoded last path segment, or "Desconhecido" when there is
        /// none. The platform looks the title up in the media store.
        /// </summary>
        public string GetTitle(Context context) => Uri?.LastPathSegment ?? "Desconhecido";

        public void Play()
        {
            IsPlaying = true;
            Console.WriteLine("TONE ringtone " + Uri);
        }

        public void Stop()
        {
            if (IsPlaying)
                Console.WriteLine("TONE stop " + Uri);
            IsPlaying = false;
        }
    }

    public static class RingtoneManager
    {
        public const string ActionRingtonePicker = "android.intent.action.RINGTONE_PICKER";
        public const string ExtraRingtoneTitle = "android.intent.extra.ringtone.TITLE";
        public const string ExtraRingtoneShowSilent = "android.intent.extra.ringtone.SHOW_SILENT";
        public const string ExtraRingtoneShowDefault = "android.intent.extra.ringtone.SHOW_DEFAULT";
        public const string ExtraRingtoneDefaultUri = "android.intent.extra.ringtone.DEFAULT_URI";
        public const string ExtraRingtoneExistingUri = "android.intent.extra.ringtone.EXISTING_URI";
        public const string ExtraRingtonePickedUri = "android.intent.extra.ringtone.PICKED_URI";

        /// <summary>
        /// The type is ignored, and the result is always the platform's default ringtone setting
        /// URI.
        /// </summary>
        public static Net.Uri GetDefaultUri(RingtoneType type) => Net.Uri.Parse("content://settings/system/ringtone");

        public static Ringtone GetRingtone(Context context, Net.Uri ringtoneUri) => new Ringtone(ringtoneUri);
    }

    public enum AudioUsageKind
    {
        Notification = 5
    }

    public sealed class AudioAttributes : Java.Lang.Object
    {
        private AudioAttributes(AudioUsageKind usage)
        {
            Usage = usage;
        }

        public AudioUsageKind Usage { get; }

        public class Builder : Java.Lang.Object
        {
            private AudioUsageKind usage;

            public Builder SetUsage(AudioUsageKind usage)
            {
                this.usage = usage;
                return this;
            }

            public AudioAttributes Build() => new AudioAttributes(usage);
        }
    }
}
