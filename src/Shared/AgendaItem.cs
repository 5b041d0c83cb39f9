/*
 * One directory entry that XmlParser builds from the agenda XML the switch sends.
 */
namespace Tallelio.Shared
{
    public class AgendaItem
    {
        public string NameRamal { get; set; }
        public string UsernameRamal { get; set; }
        public bool InternalRamal { get; set; }
    }
}
