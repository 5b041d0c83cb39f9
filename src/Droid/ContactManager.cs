/*
 * Keeps one shared, lazily created store of contacts in two lists: phone contacts read from the
 * Android contacts provider, and PABX extensions filled in by callers. LoadContacts rebuilds
 * Contacts from the provider and merges rows that share a lookup key into one contact with several
 * numbers. It returns a copy sorted by name. Number lookups search phone contacts first, then PABX
 * entries by their first number only. SortContactsPabx reorders the PABX list in place, and
 * SelectedContact is a field that other code sets and reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Database;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Tallelio.Shared;

namespace Tallelio.Droid
{
    public class ContactManager
    {
        private static ContactManager _instance;

        /// <summary>
        /// Rebuilt by LoadContacts and kept in provider row order, not sorted.
        /// </summary>
        public List<ContactShared> Contacts;
        /// <summary>
        /// Lookups match each entry only on its first number.
        /// </summary>
        public List<ContactShared> ContactsPABX;

        public ContactShared SelectedContact;

        private ContactManager()
        {
            Contacts = new List<ContactShared>();
            ContactsPABX = new List<ContactShared>();
        }

        public static ContactManager Instance
        {
            get
            {
                // Creates the single instance on first access; later reads return that same
                // object.
                if (_instance == null)
                    _instance = new ContactManager();
                return _instance;
            }
        }

        /// <summary>
        /// Entries with an empty Numbers list are skipped. Returns null when no entry's first
        /// number equals number.
        /// </summary>
        public ContactShared GetContactPABX(string number)
        {
            return ContactsPABX.FirstOrDefault(p => {
                if (p.Numbers.Count > 0)
                {
                        return (p.Numbers[0] == number);
                }

                return false;
            });
        }

        /// <summary>
        /// count follows the position in the Select sequence, so the contact returned from Contacts
        /// is the one whose number list matched. Phone contacts win over PABX entries when a number
        /// appears in both.
        /// </summary>
        public ContactShared GetContactByNumber(string number)
        {
            var count = 0;
            foreach (var numberList in Instance.Contacts.Select(p => p.Numbers))
            {
                if (numberList.Contains(number))
                {
                    return Contacts[count];
                }
                count++;
            }

            // The fallback uses the same first-number rule as GetContactPABX and returns null when
            // nothing matches.
            return ContactsPABX.FirstOrDefault(p =>
            {
                if (p.Numbers.Count > 0)
                {
                    return (p.Numbers[0] == number);
                }

                return false;
            });

        }

        /// <summary>
        /// Returns a sorted list even when a permission is missing or the query throws. In those
        /// cases Contacts keeps its previous contents, because it is cleared only after the query
        /// returns.
        /// </summary>
        public List<ContactShared> LoadContacts(Context Activity)
        {
            Android.Net.Uri uri = ContactsContract.CommonDataKinds.Phone.ContentUri;

            // Querying Phone.ContentUri yields one row per phone number, so a contact with two
            // numbers arrives as two rows that share a lookup key.
            var projection = new[] { ContactsContract.Data.InterfaceConsts.Id,
                    ContactsContract.Contacts.InterfaceConsts.DisplayName,
                    ContactsContract.Data.InterfaceConsts.PhotoUri,
                    ContactsContract.CommonDataKinds.Phone.Number,
                    ContactsContract.Contacts.InterfaceConsts.HasPhoneNumber,
                    ContactsContract.Contacts.InterfaceConsts.LookupKey};

            //get contacts
            if (Activity != null &&
                ContextCompat.CheckSelfPermission(Activity,
                Android.Manifest.Permission.ReadContacts) == Android.Content.PM.Permission.Granted &&

                 ContextCompat.CheckSelfPermission(Activity,
                Android.Manifest.Permission.WriteContacts) == Android.Content.PM.Permission.Granted)
            {
                try
                {
                    ICursor cursor = Activity.ContentResolver.Query(uri, projection, null, null, null);

                    Contacts.Clear();
                    // lookupkeys runs in parallel with Contacts, which was just cleared. Index i
                    // of each list refers to the same contact, which lets a repeated key find its
                    // contact through IndexOf.
                    List<string> lookupkeys = new List<string>();

                    if (cursor.MoveToFirst())
                    {
                        do
                        {
                            var id = cursor.GetLong(cursor.GetColumnIndex(projection[0]));
                            var name = cursor.GetString(cursor.GetColumnIndex(projection[1]));
                            // A blank or whitespace-only display name is replaced by a fixed
                            // placeholder.
                            if (string.IsNullOrWhiteSpace(name))
                                name = "(Sem nome)";
                            var image = cursor.GetString(cursor.GetColumnIndex(projection[2]));
                            var number = cursor.GetString(cursor.GetColumnIndex(projection[3]));
                            var lookupkey = cursor.GetString(cursor.GetColumnIndex(projection[5]));

                            // Example: rows (keyA, 111), (keyA, 222), (keyA, 111) give one contact
                            // with Numbers [111, 222]. The id, name and image come from the first
                            // row.
                            if (!lookupkeys.Contains(lookupkey))
                            {
                                lookupkeys.Add(lookupkey);

                                ContactShared temp = new ContactShared();
                                temp.Id = id;
                                temp.Name = name;
                                temp.Image = image;
                                temp.Numbers.Add(number);
                                Contacts.Add(temp);
                            }
                            else
                            {
                                var contactToChange = Contacts[lookupkeys.IndexOf(lookupkey)];
                                if (!contactToChange.Numbers.Contains(number))
                                {
                                    contactToChange.Numbers.Add(number);
                                }
                            }

                        } while (cursor.MoveToNext());

                    }

                    cursor.Close();

                }
                catch (System.Exception e)
                {
                    Console.WriteLine("Error: " + e.Message);
                }
            }

            // OrderBy is stable and builds a new list, so contacts with equal names keep provider
            // order and Contacts itself stays unsorted.
            return Contacts.OrderBy(s => s.Name).ToList();

        }

        public void SortContactsPabx()
        {
            // Monitored entries come first, then entries with InternalNumber set, then a
            // case-insensitive name order. Example: a monitored "Zé" sorts before an unmonitored
            // "Ana".
            ContactsPABX.Sort(delegate (ContactShared p1, ContactShared p2)
            {
                if (p1.IsMonitored != p2.IsMonitored)
                    return (p1.IsMonitored == false ? 1 : -1);
                else if (p1.InternalNumber != p2.InternalNumber)
                    return (p1.InternalNumber == false ? 1 : -1);
                else
                    return p1.Name.ToLower().CompareTo(p2.Name.ToLower());
            });

        }   
    }
}
