/*
 * Logs a user into the site and then fetches a chat password for them, reporting one success flag
 * through an event. LoginAsync URL-encodes the username and password into an ISO-8859-1 form body
 * and posts it through Helper.PostToWeb. A failed or rejected post ends the flow with false.
 * Otherwise the returned cookies are stored on the UserAccount, and GetChatPasswordAsync sends
 * them back on a GET and scrapes a userpw value from the page. The result is true only when that
 * value is set, and OnLoginAsyncCompleted raises the event through the UI dispatcher instead of on
 * the network callback thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DALTATO.WebClient.Util;
using System.Text;
using System.Text.RegularExpressions;
using DALTATO.WebClient.Data;
using System.Net;

namespace DALTATO.WebClient
{
    /// <summary>
    /// Carries the outcome of one login attempt. Success is true only when both the form post and
    /// the chat-password lookup succeeded.
    /// </summary>
    public class AccountServiceLoginAsyncEventArgs : EventArgs
    {
        private bool _Success;
        public bool Success
        {
            get
            {
                return _Success;
            }
            set
            {
                _Success = value;
            }
        }
        public AccountServiceLoginAsyncEventArgs(bool success)
        {
            _Success = success;
        }
    }

    public class AccountService
    {
        public event EventHandler<AccountServiceLoginAsyncEventArgs> LoginAsyncCompleted;
        public void LoginAsync(UserAccount user)
        {
            // The form body is built by concatenation, so each user-supplied value is URL-encoded
            // to keep a & or = in a name or password from splitting the fields. For example, the
            // password a&b is sent as a%26b.
            var encoding = Encoding.GetEncoding("ISO-8859-1");
            String data = "username=" + HttpUtility.UrlEncode(user.Username) + "&user_password=" + HttpUtility.UrlEncode(user.Password) + "&op=login";
            byte[] dataByte = encoding.GetBytes(data);
            // The true flag makes PostToWeb send a POST with no cookies. The callback receives the
            // response text and the cookies the request's container holds for the login URI after
            // the response.
            Helper.PostToWeb(new Uri(Common.DALTATO_URL + "/modules.php?name=Your_Account"), dataByte, true, null, (responseString, cookie) =>
            {
                // A null response means PostToWeb caught an exception. The text check treats the
                // site's rejection message as a failed login even though the HTTP request itself
                // succeeded.
                if (responseString == null || responseString.Contains("Login Incorrect"))
                {
                    OnLoginAsyncCompleted(new AccountServiceLoginAsyncEventArgs(false));
                    return;
                }

                // Get the sid/cookie
                user.SessionCookie = cookie;

                // Get chat password
                GetChatPasswordAsync(user, () =>
                {
                    // UserPw is assigned only when GetChatPasswordAsync's regex matched, so a
                    // non-null value is the success test.
                    if (user.UserPw != null)
                    {
                        OnLoginAsyncCompleted(new AccountServiceLoginAsyncEventArgs(true));
                    }
                    else
                    {
                        OnLoginAsyncCompleted(new AccountServiceLoginAsyncEventArgs(false));
                    }
                });
                return;
            });
        }

        /// <summary>
        /// Fetches the page with a GET carrying the session cookies and copies the first userpw=
        /// value into user.UserPw. The callback runs on every path, including failure, so
        /// LoginAsync can still report a result; on failure UserPw is not changed.
        /// </summary>
        private void GetChatPasswordAsync(UserAccount user, Action callback)
        {
            Helper.PostToWeb(new Uri(Common.DALTATO_URL + "/modules.php?name=About_DALTATO"), null, false, user.SessionCookie,
                (responseString, cookie) =>
                {
                    if (responseString == null)
                    {
                        callback();
                        return;
                    }
                    // Captures everything after userpw= up to the next double quote. For example,
                    // userpw=abc123" yields abc123.
                    Regex rgx = new Regex("userpw=([^\"]+)\"", RegexOptions.Compiled);
                    Match match = rgx.Match(responseString);
                    if (!match.Success)
                    {
                        Helper.Debug("get userpw failed");
                        callback();
                        return;
                    }
                    user.UserPw = match.Groups[1].Value;
                    callback();
                    return;
                }
            );
        }

        /// <summary>
        /// The delegate is copied to a local before the null check, so a handler removed between
        /// the check and the call cannot cause a null invocation. BeginInvoke queues the call on
        /// the UI dispatcher and returns without waiting for it.
        /// </summary>
        protected virtual void OnLoginAsyncCompleted(AccountServiceLoginAsyncEventArgs e)
        {
            EventHandler<AccountServiceLoginAsyncEventArgs> handler = LoginAsyncCompleted;
            if (handler != null)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    handler(this, e);
                });
            }
        }
    }
}
