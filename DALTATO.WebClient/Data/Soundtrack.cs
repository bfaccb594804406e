/*
 * Describes the track currently playing (title, artist, album, their page links, cover image URL
 * and length) as a bindable object. Each setter stores the value and raises NotifyPropertyChanged
 * with the property's name. NowPlayingInfo fills it field by field while scraping the playing
 * page, so any field it could not find stays null or zero.
 */
namespace DALTATO.WebClient.Data
{
    public class Soundtrack : BaseData
    {
        private string _title;
        private string _Artist;
        private string _ArtistUrl;
        private string _Album;
        /// <summary>
        /// AlbumUrl is stored as an absolute URL: the scraper prefixes the base URL and a slash to
        /// the link taken from the page.
        /// </summary>
        private string _AlbumUrl;
        /// <summary>
        /// Holds the whole number read from the page's countdownTime script value, with no unit
        /// conversion. It stays 0 when that value is not found.
        /// </summary>
        private int _Duration;
        private string _Other;
        /// <summary>
        /// AlbumArt is stored as an absolute URL: the scraper prefixes the base URL to the relative
        /// img src.
        /// </summary>
        private string _AlbumArt;

        /// <summary>
        /// Like every setter here, this one notifies even when the value is unchanged, and the name
        /// string must match the property for bindings to update.
        /// </summary>
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                NotifyPropertyChanged("Title");
            }
        }
        public string Artist
        {
            get
            {
                return _Artist;
            }
            set
            {
                _Artist = value;
                NotifyPropertyChanged("Artist");
            }
        }
        public string ArtistUrl
        {
            get
            {
                return _ArtistUrl;
            }
            set
            {
                _ArtistUrl = value;
                NotifyPropertyChanged("ArtistUrl");
            }
        }
        public string Album
        {
            get
            {
                return _Album;
            }
            set
            {
                _Album = value;
                NotifyPropertyChanged("Album");
            }
        }
        public string AlbumUrl
        {
            get
            {
                return _AlbumUrl;
            }
            set
            {
                _AlbumUrl = value;
                NotifyPropertyChanged("AlbumUrl");
            }
        }
        public int Duration
        {
            get
            {
                return _Duration;
            }
            set
            {
                _Duration = value;
                NotifyPropertyChanged("Duration");
            }
        }
        public string Other
        {
            get
            {
                return _Other;
            }
            set
            {
                _Other = value;
                NotifyPropertyChanged("Other");
            }
        }
        public string AlbumArt
        {
            get
            {
                return _AlbumArt;
            }
            set
            {
                _AlbumArt = value;
                NotifyPropertyChanged("AlbumArt");
            }
        }
    }
}
