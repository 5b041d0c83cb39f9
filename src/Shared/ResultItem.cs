/*
 * Contract for result items that report their type as a string.
 */
namespace Tallelio.Shared
{
    public interface ResultItem
    {
        string ResultType();
    }
}
