/*
 * Stand-in for the Windows Phone 7 SDK's System.Windows.Controls and System.Windows.Navigation: the
 * text box and button the main page holds, and the frame that maps a page URI to its class.
 */
using System;
using System.Collections.Generic;

namespace System.Windows.Controls
{
    public class TextBox : Control
    {
        public string Text { get; set; }
    }

    public class Button : Control
    {
        public event RoutedEventHandler Click;

        internal void PerformClick()
        {
            if (Click != null)
                Click(this, new RoutedEventArgs());
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }
}

namespace System.Windows.Navigation
{
    using Microsoft.Phone.Controls;

    public class NavigationEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The phone's frame: "/View/SettingPage.xaml" names the class View.SettingPage under the
    /// application's namespace. A page that is shown gets OnNavigatedTo and Loaded, one that is left
    /// OnNavigatedFrom; the pages left behind are kept for GoBack.
    /// </summary>
    public class NavigationService
    {
        private readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();

        internal PhoneApplicationPage Content { get; private set; }

        internal bool CanGoBack
        {
            get { return backStack.Count > 0; }
        }

        public bool Navigate(Uri source)
        {
            Type appType = Application.Current.GetType();
            string name = appType.Namespace + source.OriginalString.Replace(".xaml", "").Replace('/', '.');
            PhoneApplicationPage page = (PhoneApplicationPage)Activator.CreateInstance(appType.Assembly.GetType(name, true));
            if (Content != null)
            {
                Content.OnNavigatedFrom(new NavigationEventArgs());
                backStack.Push(Content);
            }
            Show(page);
            return true;
        }

        public void GoBack()
        {
            Content.OnNavigatedFrom(new NavigationEventArgs());
            Show(backStack.Pop());
        }

        private void Show(PhoneApplicationPage page)
        {
            Content = page;
            page.NavigationService = this;
            page.OnNavigatedTo(new NavigationEventArgs());
            page.RaiseLoaded();
        }
    }
}
