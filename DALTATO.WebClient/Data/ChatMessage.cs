/*
 * Holds one chat line (when it was posted, who wrote it and its text) as a bindable object. Each
 * setter raises a change notification through BaseData.NotifyPropertyChanged. A shared static
 * table maps hyphen-wrapped smiley codes to image file names.
 */
using System;
using System.Collections.Generic;

namespace DALTATO.WebClient.Data
{
    public class ChatMessage : BaseData
    {
        /// <summary>
        /// Keys are codes wrapped in hyphens, such as -smile-, and values are bare file names with
        /// no path. Several keys differ from their file names, such as -careless- mapping to
        /// none.gif and -sigh- to sighw.gif, so a lookup needs the exact key. Lookups are
        /// case-sensitive because no comparer is passed. The field is public and mutable, so any
        /// caller can add or replace entries.
        /// </summary>
        public static Dictionary<string, string> SMILEY_MAPPING = new Dictionary<string, string>()
        {
            {"-bigeek-",        "bigeek.gif"},
            {"-biggrin-",       "biggrin.gif"},
            {"-bigrazz-",       "bigrazz.gif"},
            {"-confusedw-",     "confusedw.gif"},
            {"-cool-",          "cool.gif"},
            {"-cry-",           "cry.gif"},
            {"-dead-",          "dead.gif"},
            {"-eek-",           "eek.gif"},
            {"-embarrassed-",   "embarrassed.gif"},
            {"-laugh-",         "laugh.gif"},
            {"-mad-",           "mad.gif"},
            {"-no-",            "no.gif"},
            {"-careless-",      "none.gif"},
            {"-razz-",          "razz.gif"},
            {"-wine-",          "wine.gif"},
            {"-rolleyes-",      "rolleyes.gif"},
            {"-sad-",           "sad.gif"},
            {"-shy-",           "shy.gif"},
            {"-sigh-",          "sighw.gif"},
            {"-sleep-",         "sleepw.gif"},
            {"-smile-",         "smile.gif"},
            {"-smilegrin-",     "smilewinkgrin.gif"},
            {"-upset-",         "upsetw.gif"},
            {"-wink-",          "wink.gif"},
            {"-yes-",           "yes.gif"},
            {"-beer-",          "beer.gif"},
            {"-beerl-",         "beerl.gif"},
            {"-hotcup-",        "hotcup.gif"},
            {"-martini-",       "martini.gif"},
            {"-tab-",           "tab.gif"},
            {"-happyno-",       "smileno.gif"},
            {"-sadyes-",        "sadyes.gif"},
            {"-champagne1-",    "champagne1.png"},
            {"-champagne2-",    "champagne2.gif"}
        };

        /// <summary>
        /// The backing fields are written only through the properties below, so every change raises
        /// a notification.
        /// </summary>
        private DateTime _Timestamp;
        private string _Author;
        private string _Message;

        /// <summary>
        /// The setter notifies even when the new value equals the old one. The name passed as a
        /// string literal must match the property name, or bound views will not refresh.
        /// </summary>
        public DateTime Timestamp
        {
            get
            {
                return _Timestamp;
            }
            set
            {
                _Timestamp = value;
                NotifyPropertyChanged("Timestamp");
            }
        }
        public string Author
        {
            get
            {
                return _Author;
            }
            set
            {
                _Author = value;
                NotifyPropertyChanged("Author");
            }
        }
        public string Message
        {
            get
            {
                return _Message;
            }
            set
            {
                _Message = value;
                NotifyPropertyChanged("Message");
            }
        }
    }
}
