/*
 * Provides the network and debugging plumbing that the client's services share. An instance
 * downloads a page as text with WebClient and raises DownloadWebpageAsyncCompleted directly, with
 * the HTML or with null on error; callers subscribe before calling DownloadWebpageAsync. The
 * static PostToWeb runs an HttpWebRequest as a form POST or a plain GET and sends any cookies
 * passed in. It hands its callback the response text and the cookies held for the URI afterwards,
 * or null and null on any caught exception. The remaining statics write to the debug output and
 * offer small regex helpers for HTML.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace DALTATO.WebClient.Util
{
    class Helper
    {
        public event EventHandler<HelperDownloadWebpageEventArgs> DownloadWebpageAsyncCompleted;

        /// <summary>
        /// The pattern is non-greedy, so each tag is removed separately: "a&lt;b&gt;c&lt;/b&gt;d"
        /// becomes "acd". A greedy pattern would remove everything from the first &lt; to the last
        /// &gt;, leaving "ad".
        /// </summary>
        public static Regex htmlRegex = new Regex("<.*?>", RegexOptions.Compiled); 

        public void DownloadWebpageAsync(string url)
        {
            // Defaults to ISO-8859-1, the same encoding the login form body is built with.
            DownloadWebpageAsync(url, "ISO-8859-1");
        }

        public void DownloadWebpageAsync(string url, string encoding)
        {
            Helper.Debug("url=" + url);
            System.Net.WebClient client = new System.Net.WebClient();
            // These headers present the request as a browser asking for HTML in US English.
            client.Headers["User-Agent"] = "Mozilla/5.0 (compatible; MSIE 9.0;";
            client.Headers["Accept"] = "text/html, application/xhtml+xml,*/*";
            client.Headers["HTTP_ACCEPT_LANGUAGE"] = "en-US";
            client.Headers["Accept-Language"] = "en-US";
            
            // The handler is attached before the download starts, so the completion is not missed.
            // Each call uses a new WebClient, so concurrent downloads on one Helper all raise the
            // same event.
            client.DownloadStringCompleted +=new DownloadStringCompletedEventHandler(client_DownloadStringCompleted);
            client.Encoding = System.Text.Encoding.GetEncoding(encoding);
            client.DownloadStringAsync(new Uri(url));
        }

        void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // On an error, subscribers still get the event with null Html, so they can finish
            // their own flow.
            if (e.Error != null)
            {
                Helper.Debug(e.Error);
                OnDownloadWebpageAsyncCompleted(new HelperDownloadWebpageEventArgs(null));
                return;
            }

            // Reading e.Result throws when the operation was cancelled, and then no event is
            // raised. The catch also absorbs exceptions thrown by subscribers, which are only
            // logged.
            try
            {
                Helper.Debug(e.Result);
                OnDownloadWebpageAsyncCompleted(new HelperDownloadWebpageEventArgs(e.Result));
            }
            catch (Exception ex)
            {
                Helper.Debug(ex.Message + ex.StackTrace);
            }
        }
        /// <summary>
        /// Invokes subscribers synchronously on the calling thread, without any dispatcher.
        /// </summary>
        protected virtual void OnDownloadWebpageAsyncCompleted(HelperDownloadWebpageEventArgs e)
        {
            EventHandler<HelperDownloadWebpageEventArgs> handler = DownloadWebpageAsyncCompleted;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public static void Debug(string message)
        {
            System.Diagnostics.Debug.WriteLine(message);
        }
        public static void Debug(Exception ex)
        {
            // Joins the message and stack trace with CR LF, so the trace starts on its own line.
            Debug(ex.Message + "\r\n" + ex.StackTrace);
        }
        public static void Debug(string message, Exception ex)
        {
            Debug(message + "=>" + ex.Message + "\r\n" + ex.StackTrace);
        }

        //------------------------------
        // HTML Helpers
        //------------------------------
        public static string StripTagsRegexCompiled(string source)
        {
            // The source must not be null, because Regex.Replace throws on null input.
            return htmlRegex.Replace(source, string.Empty);
        }
        /// <summary>
        /// Reads from the reader's current position and returns the first matching line's Match,
        /// leaving the reader just past that line. If no line matches, it returns null after
        /// consuming the rest of the input.
        /// </summary>
        public static Match ForwardMatch(StringReader reader, Regex rgx)
        {
            do
            {
                string line = reader.ReadLine();
                if (line == null)
                    break;
                    
                Match mc = rgx.Match(line);
                if (mc.Success)
                    return mc;

            } while (reader.Peek () != -1);

            return null;
        }

        //------------------------------
        // POST to server
        //------------------------------
        public static void PostToWeb(Uri uri, byte[] data, bool isMethodPost, CookieCollection cookie, Action<string, CookieCollection> callback)
        {
            // For POST, data must be non-null because its length is read. For GET, data is ignored
            // and may be null, as GetChatPasswordAsync passes it.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);

            // A fresh container for each request holds the cookies passed in, tied to this URI,
            // and collects any cookies the response sets. Both are read back for the same URI in
            // the callback.
            var cookies = new CookieContainer();
            if (cookie != null)
            {
                cookies.Add(uri, cookie);
            }
            request.CookieContainer = cookies;

            if (isMethodPost)
            {
                // In POST mode the body is written inside the request-stream callback, and the
                // response is requested only after that write.
                request.Method = "post";
                request.ContentType = "application/x-www-form-urlencoded";

                request.BeginGetRequestStream((asynchronousResult) =>
                {
                    try
                    {
                        using (Stream postStream = request.EndGetRequestStream(asynchronousResult))
                        {
                            postStream.Write(data, 0, data.Length);
                            postStream.Close();
                        }
                        request.BeginGetResponse((asynchronousResponseResult) =>
                        {
                            try
                            {
                                string responseString = null;
                                using (HttpWebResponse httpWebResponse = (HttpWebResponse)request.EndGetResponse(asynchronousResponseResult))
                                {
                                    using (Stream streamResponse = httpWebResponse.GetResponseStream())
                                    {
                                        System.IO.StreamReader reader = new System.IO.StreamReader(streamResponse);
                                        responseString = reader.ReadToEnd();
                                        streamResponse.Close();
                                    }
                                    httpWebResponse.Close();
                                }
                                Debug("responseString=" + responseString);

                                if (callback != null)
                                {
                                    // Returns the cookies the container holds for the request URI
                                    // after the response, which covers both the cookies passed in
                                    // and any the server set.
                                    callback(responseString, request.CookieContainer != null ? request.CookieContainer.GetCookies(request.RequestUri) : null);
                                }
                            }
                            catch (Exception ex)
                            {
                                Debug(ex);

                                if (callback != null)
                                {
                                    // Any failure getting or reading the response, including a
                                    // non-success HTTP status that EndGetResponse turns into a
                                    // WebException, yields a (null, null) callback.
                                    callback(null, null);
                                }
                            }
                            return;
                        }, request);
                    }
                    catch (Exception ex)
                    {
                        // Failures opening or writing the request stream, or starting the response
                        // request, also yield (null, null).
                        Debug(ex);
                        if (callback != null)
                        {
                            callback(null, null);
                        }
                    }
                    return;
                }, request);

                // This return keeps the POST path from also starting the GET request below.
                return;
            }


            // Without isMethodPost, the request goes out with its default GET method and no body.
            request.BeginGetResponse((asynchronousResponseResult) =>
            {
                try
                {
                    string responseString = null;
                    using (HttpWebResponse httpWebResponse = (HttpWebResponse)request.EndGetResponse(asynchronousResponseResult))
                    {
                        using (Stream streamResponse = httpWebResponse.GetResponseStream())
                        {
                            System.IO.StreamReader reader = new System.IO.StreamReader(streamResponse);
                            responseString = reader.ReadToEnd();
                            streamResponse.Close();
                        }
                        httpWebResponse.Close();
                    }
                    Debug("responseString=" + responseString);

                    if (callback != null)
                    {
                        callback(responseString, request.CookieContainer != null ? request.CookieContainer.GetCookies(request.RequestUri) : null);
                    }
                }
                catch (Exception ex)
                {
                    Debug(ex);
                    if (callback != null)
                    {
                        callback(null, null);
                    }
                }
                return;

            }, request);
            
        }
    }
}
