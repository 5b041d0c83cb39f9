/*
 * Lazily created singleton that holds two in-memory contact lists, the device contacts and the
 * PABX contacts, plus a selected contact, with number lookup and PABX sorting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Tallelio.Shared
{
    public class ContactSharedManager
    {
        private static ContactSharedManager _instance = null;

        public List<ContactShared> Contacts;
        public List<ContactShared> ContactsPABX;

        public ContactShared SelectedContact;

        private ContactSharedManager()
        {
            Contacts = new List<ContactShared>();
            ContactsPABX = new List<ContactShared>();
        }

        public static ContactSharedManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ContactSharedManager();
                }
                return _instance;
            }
        }

        public ContactShared GetContactPABX(string number)
        {
            // Matches only each PABX contact's first number; a contact with no numbers is skipped.
            return ContactsPABX.FirstOrDefault(p => p.Numbers.Count > 0 && p.Numbers[0].Equals(number));
        }

        public ContactShared GetContactByNumber(string number)
        {
            // counter follows the list order, so the index of the matching number list is also the
            // index of its contact in Contacts. The first contact holding the number wins; null if
            // none.
            int counter = 0;
            var listaNumbers = Instance.Contacts.Select(p => p.Numbers).ToList();

            foreach (var numbers in listaNumbers)
            {
                if (numbers.Contains(number))
                {
                    return Contacts[counter];
                }

                counter++;
            }

            return null;
        }

        public void SortContactsPabx()
        {
            // OrderBy is stable, so the second sort keeps the name order inside each group:
            // monitored contacts come first, A to Z, then the rest, A to Z.
            ContactsPABX = ContactsPABX.OrderBy(c => c.Name).OrderBy(c => c.IsMonitored ? 0 : 1).ToList();
        }
    }
}
