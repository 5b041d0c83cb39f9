/*
 * Default dial strings for conference and flash.
 */
namespace Tallelio.Shared
{
    public class DefaultCommands
    {
        public static string CONFERENCE = "#700";
        public static string FLASH = "**";
    }
}
