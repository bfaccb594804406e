/*
 * Holds the base URL that the account and now-playing requests append their paths to.
 */
namespace DALTATO.WebClient.Data
{
    public class Common
    {
        public const string DALTATO_URL = "http://www.music-radio.example";
    }
}
