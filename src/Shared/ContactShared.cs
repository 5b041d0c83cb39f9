/*
 * A contact record whose equality and hash code depend only on Name and the first entry of
 * Numbers, so Id, Image and the online or monitoring flags never affect comparisons or hashed
 * lookups.
 */
using System;
using System.Collections.Generic;
namespace Tallelio.Shared
{
    public class ContactShared : IEquatable<ContactShared>
    {
        public long Id;
        public string Name;
        public string Image;

        public bool IsOnline;
        public bool InternalNumber;

        public bool IsMonitored;
        public long MonitorSubscribeId;

        public List<String> Numbers = new List<String>();

        /// <summary>
        /// Two contacts are equal when they have the same number of entries in Numbers, the same
        /// Name and, if they have any numbers, the same first number. For example, ["201","9999"]
        /// and ["201","8888"] match when the names match. Name must not be null, or the call
        /// throws.
        /// </summary>
        public bool Equals(ContactShared other)
        {
            if (other == null)
            {
                return false;
            }
            if (this.Numbers.Count != other.Numbers.Count)
            {
                return false;
            }
            if (this.Numbers.Count == 0 && other.Numbers.Count == 0)
            {
                return this.Name.Equals(other.Name);
            }
            return Name.Equals(other.Name) && this.Numbers[0].Equals(other.Numbers[0]);
        }

        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }
            ContactShared c = obj as ContactShared;
            if (c == null)
            {
                return false;
            }
            return Equals(c);
        }

        /// <summary>
        /// This combines the same fields that Equals compares, so contacts that are equal always
        /// get the same hash code.
        /// </summary>
        public override int GetHashCode()
        {
            if (Numbers.Count == 0)
                return Name.GetHashCode();
            return this.Name.GetHashCode() ^ this.Numbers[0].GetHashCode();
        }
    }
}
