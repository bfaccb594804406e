/*
 * Stand-in for the Windows Phone 7 SDK's System.Net.HttpUtility: hands on to the framework's encoder.
 */
namespace System.Net
{
    public static class HttpUtility
    {
        public static string UrlEncode(string url)
        {
            return WebUtility.UrlEncode(url);
        }
    }
}
