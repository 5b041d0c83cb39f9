// Stand-in for Microsoft.AppCenter.Analytics, which is not served here. The app only imports its
// namespace; nothing is sent anywhere.
namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
    }
}
