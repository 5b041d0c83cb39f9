/*
 * Holds one call-log entry as stored by CallHistoryManager; ResultType formats its day, using
 * Date.Date so the time of day is dropped.
 */
using System;

namespace Tallelio.Shared
{
    public class CallHistoryItem : ResultItem
    {
		public string Number { get; set; }
		public DateTime Date { get; set; }
		public TimeSpan Duration { get; set; }
		public string ContactName { get; set; }
		public CallStatus CallStatus { get; set; }
		public string ContactImg { get; set; }

		//get the date string
		public string ResultType()
		{
			return string.Format("{0:dddd dd, MMMM, yyyy}", Date.Date);
		}
	}
}
