/*
 * Carries a user's login credentials plus what the login produces: the session cookies returned by
 * the site and the chat password scraped afterwards. AccountService.LoginAsync reads Username and
 * Password and then writes SessionCookie and UserPw. GetChatPasswordAsync sends SessionCookie back
 * on its request. Every setter raises a change notification.
 */
namespace DALTATO.WebClient.Data
{
    public class UserAccount : BaseData
    {
        private string _Username;
        private string _Password;
        /// <summary>
        /// Holds the cookies the request container had for the login URI after the post. PostToWeb
        /// re-adds them for later requests.
        /// </summary>
        private System.Net.CookieCollection _SessionCookie;
        private string _UserPw;

        public string Username
        {
            get
            {
                return _Username;
            }
            set
            {
                _Username = value;
                NotifyPropertyChanged("Username");
            }
        }
        public string Password
        {
            get
            {
                return _Password;
            }
            set
            {
                _Password = value;
                NotifyPropertyChanged("Password");
            }
        }
        public System.Net.CookieCollection SessionCookie
        {
            get
            {
                return _SessionCookie;
            }
            set
            {
                _SessionCookie = value;
                NotifyPropertyChanged("SessionCookie");
            }
        }
        /// <summary>
        /// Stays null until a chat-password lookup finds a userpw value. LoginAsync treats null as
        /// failure.
        /// </summary>
        public string UserPw
        {
            get
            {
                return _UserPw;
            }
            set
            {
                _UserPw = value;
                NotifyPropertyChanged("UserPw");
            }
        }
    }
}
