/*
 * Links a call session ID to the caller's name and number. The empty constructor leaves 0 and
 * nulls.
 */
namespace Tallelio.Shared
{
    public class SessionItem
    {
        public long SessionID;
        public string caller;
        public string callerNumber;

        public SessionItem()
        {
        }

        public SessionItem(long sessionId, string caller, string callerNumber)
        {
            SessionID = sessionId;
            this.caller = caller;
            this.callerNumber = callerNumber;
        }
    }

}
