// Stand-in device (not part of Android): the device's contacts provider (ContactsContract, authority
// com.android.contacts) over contacts.json in the data folder.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Database;

namespace Android.Host
{
    /// <summary>
    /// contacts.json holds [{"id": 1, "name": "Ana", "numbers": ["2001"], "photo": null}, ...] (id defaults to the place in
    /// the list). A query gives one row per phone number with the columns asked for; a selection is "column = ?".
    /// </summary>
    public class ContactsProvider : ContentProvider
    {
        private static readonly string[] columns = { "_id", "display_name", "photo_uri", "data1", "has_phone_number", "lookup" };

        public static string FilePath => Path.Combine(Device.DataDir, "contacts.json");

        public override ICursor Query(Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            projection ??= columns;
            int[] index = projection.Select(p => Array.IndexOf(columns, p) is int i && i >= 0 ? i : throw new ArgumentException("Invalid column " + p)).ToArray();
            int where = -1;
            if (selection != null)
            {
                Match m = Regex.Match(selection, @"^\s*(\w+)\s*=\s*\?\s*$");
                if (!m.Success || (where = Array.IndexOf(columns, m.Groups[1].Value)) < 0)
                    throw new ArgumentException("Invalid selection " + selection);
            }
            var cursor = new MatrixCursor(projection);
            if (!File.Exists(FilePath))
                return cursor;
            int n = 0;
            foreach (JsonElement c in JsonDocument.Parse(File.ReadAllText(FilePath)).RootElement.EnumerateArray())
            {
                n++;
                long id = c.TryGetProperty("id", out JsonElement e) ? e.GetInt64() : n;
                string name = c.TryGetProperty("name", out e) ? e.GetString() : null;
                string photo = c.TryGetProperty("photo", out e) && e.ValueKind == JsonValueKind.String ? e.GetString() : null;
                foreach (JsonElement number in c.TryGetProperty("numbers", out e) ? e.EnumerateArray().ToArray() : new JsonElement[0])
                {
                    object[] row = { id, name, photo, number.GetString(), 1, "lookup" + id };
                    if (where < 0 || row[where]?.ToString() == selectionArgs[0])
                        cursor.AddRow(index.Select(i => row[i]).ToArray());
                }
            }
            return cursor;
        }
    }
}
