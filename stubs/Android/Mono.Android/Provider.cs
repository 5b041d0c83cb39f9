// Stand-in for Mono.Android's Android.Provider, Android.Database and the content resolver, which
// are not served here. Providers are registered by authority; the system settings are kept in memory.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Database;

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        int Count { get; }
        int GetColumnIndex(string columnName);
        bool MoveToFirst();
        bool MoveToNext();
        string GetString(int columnIndex);
        long GetLong(int columnIndex);
        void Close();
    }

    /// <summary>A cursor over rows held in memory.</summary>
    public class MatrixCursor : Java.Lang.Object, ICursor
    {
        private readonly string[] columns;
        private readonly List<object[]> rows = new List<object[]>();

        public MatrixCursor(string[] columnNames)
        {
            columns = columnNames;
        }

        public int Count => rows.Count;
        public int Position { get; private set; } = -1;

        public void AddRow(object[] columnValues) => rows.Add(columnValues);
        public int GetColumnIndex(string columnName) => Array.IndexOf(columns, columnName);
        public bool MoveToFirst() => MoveToPosition(0);
        public bool MoveToNext() => MoveToPosition(Position + 1);

        private bool MoveToPosition(int position)
        {
            Position = Math.Max(-1, Math.Min(position, rows.Count));
            return Position >= 0 && Position < rows.Count;
        }

        private object Get(int columnIndex)
        {
            if (Position < 0 || Position >= rows.Count)
                throw new CursorIndexOutOfBoundsException("Index " + Position + " requested, with a size of " + rows.Count);
            return rows[Position][columnIndex];
        }

        public string GetString(int columnIndex) => Get(columnIndex)?.ToString();
        public long GetLong(int columnIndex) => Convert.ToInt64(Get(columnIndex) ?? 0);
        public void Close()
        {
        }
    }

    public class CursorIndexOutOfBoundsException : Java.Lang.IndexOutOfBoundsException
    {
        public CursorIndexOutOfBoundsException(string message) : base(message)
        {
        }
    }
}

namespace Android.Content
{
    public abstract class ContentProvider : Java.Lang.Object
    {
        public abstract ICursor Query(Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder);
    }

    public class ContentResolver : Java.Lang.Object
    {
        public static readonly ContentResolver Instance = new ContentResolver();
        /// <summary>The providers by authority (the host part of a content:// uri).</summary>
        public static readonly Dictionary<string, ContentProvider> Providers = new Dictionary<string, ContentProvider>();

        /// <summary>
        /// In this stub, providers are found only in the static Providers table, by the uri's
        /// authority. Android looks them up among the providers installed on the device. An unknown
        /// authority gives null in both.
        /// </summary>
        public ICursor Query(Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            string s = uri.ToString();
            string authority = s.StartsWith("content://") ? s.Substring(10).Split('/')[0] : null;
            return authority != null && Providers.TryGetValue(authority, out ContentProvider provider)
                ? provider.Query(uri, projection, selection, selectionArgs, sortOrder) : null;
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionManageWriteSettings = "android.settings.action.MANAGE_WRITE_SETTINGS";

        public class SettingNotFoundException : Java.Lang.Exception
        {
            public SettingNotFoundException(string message) : base(message)
            {
            }
        }

        public static class System
        {
            public const string DtmfToneWhenDialing = "dtmf_tone";
            public static readonly Dictionary<string, string> Values = new Dictionary<string, string> { [DtmfToneWhenDialing] = "1" };

            /// <summary>
            /// The resolver argument is ignored in this stub, and values come only from the
            /// in-memory Values table, which starts with dtmf_tone set to "1". Android reads the
            /// setting from the system settings provider through that resolver. As on Android, a
            /// name that is missing or a value that is not an integer throws
            /// SettingNotFoundException.
            /// </summary>
            public static int GetInt(ContentResolver cr, string name)
            {
                lock (Values)
                    if (Values.TryGetValue(name, out string v) && int.TryParse(v, out int i))
                        return i;
                throw new SettingNotFoundException(name);
            }

            public static bool CanWrite(Context context) => context.CheckSelfPermission(Manifest.Permission.WriteSettings) == Content.PM.Permission.Granted;
        }
    }

    public static class ContactsContract
    {
        public const string Authority = "com.android.contacts";

        public static class Contacts
        {
            public static class InterfaceConsts
            {
                public const string Id = "_id";
                public const string DisplayName = "display_name";
                public const string HasPhoneNumber = "has_phone_number";
                public const string LookupKey = "lookup";
                public const string PhotoUri = "photo_uri";
            }
        }

        public static class Data
        {
            public static class InterfaceConsts
            {
                public const string Id = "_id";
                public const string DisplayName = "display_name";
                public const string PhotoUri = "photo_uri";
            }
        }

        public static class CommonDataKinds
        {
            public static class Phone
            {
                public const string Number = "data1";
                public static Net.Uri ContentUri => Net.Uri.Parse("content://com.android.contacts/data/phones");
            }
        }
    }
}
