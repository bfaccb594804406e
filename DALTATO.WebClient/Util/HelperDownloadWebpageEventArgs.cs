/*
 * Carries a downloaded page's text to DownloadWebpageAsyncCompleted subscribers. Html is null when
 * the download failed.
 */
using System;
using System.Net;

namespace DALTATO.WebClient.Util
{
    public class HelperDownloadWebpageEventArgs : EventArgs
    {
        private string _html;
        public string Html
        {
            get
            {
                return _html;
            }
            set
            {
                _html = value;
            }
        }
        public HelperDownloadWebpageEventArgs(string html)
        {
            _html = html;
        }
    }
}
