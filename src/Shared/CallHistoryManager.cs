/*
 * Keeps the call history in one lazily created shared instance built on GenericDAL, so the list is
 * read from History.fdb on first use. AddToHistory builds an item from the call details and hands
 * it to Save, which writes the whole list back to the file. The two ordered views build a new
 * sorted list on each read, so callers get a copy they can change without touching Items.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tallelio.Shared
{
    public class CallHistoryManager : GenericDAL<CallHistoryItem>
    {
        private static CallHistoryManager _instance;

		public static CallHistoryManager Instance
		{
			get
			{
				if (_instance == null)
					_instance = new CallHistoryManager();
				return _instance;
			}
		}

		public CallHistoryItem SelectedItem;

		public override string DB_FILE_NAME => "History.fdb";

		/// <summary>
		/// OrderBy is stable, so after Reverse the newest call comes first, and calls with equal
		/// dates appear in reverse of their stored order.
		/// </summary>
		public List<CallHistoryItem> ItemsOrderedByDate =>
			Items.OrderBy(p => p.Date).Reverse().ToList();

		public List<CallHistoryItem> ItemsMissedOrderedByDate =>
			Items.OrderBy(p => p.Date).Reverse().Where(p => p.CallStatus == CallStatus.MISSED).ToList();

        public void AddToHistory(string number, DateTime date, TimeSpan duration,
			string contactName, CallStatus status, string contactImg)
		{
			CallHistoryItem item = new CallHistoryItem
			{
				Number = number,
				Date = date,
				Duration = duration,
				ContactName = contactName,
				CallStatus = status,
				ContactImg = contactImg
			};
			Save(item);
		}
	}
}
