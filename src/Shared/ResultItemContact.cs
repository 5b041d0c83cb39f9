/*
 * Contract for contact results that report their type as a string.
 */
namespace Tallelio.Shared
{
    public interface ResultItemContact
    {
        string ResultType();
    }
}
