/*
 * Lists four call kinds: incoming, outgoing, missed and canceled.
 */
namespace Tallelio.Shared
{
    public enum CallStatus
    {
        INCOMING,
        OUTGOING,
        MISSED,
        CANCELED
    }
}
