/*
 * Stand-in for the Windows Phone 7 SDK's Microsoft.Phone assembly: the page, the panorama, the
 * application bar and the browser task, with only the members the app uses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : FrameworkElement
    {
        public NavigationService NavigationService { get; internal set; }

        public ApplicationBar ApplicationBar { get; set; }

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected internal virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }
    }

    public class PanoramaItem : Control
    {
    }

    public class Panorama : Control
    {
        public Panorama()
        {
            Items = new List<PanoramaItem>();
        }

        public IList<PanoramaItem> Items { get; private set; }

        public int SelectedIndex { get; private set; }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        /// <summary>The user's swipe that brings the item at index into view.</summary>
        internal void Swipe(int index)
        {
            if (index < 0 || index >= Items.Count || index == SelectedIndex)
                return;
            SelectedIndex = index;
            if (SelectionChanged != null)
                SelectionChanged(this, new SelectionChangedEventArgs());
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum ApplicationBarMode
    {
        Default,
        Minimized
    }

    public class ApplicationBar
    {
        public ApplicationBar()
        {
            Buttons = new ArrayList();
            MenuItems = new ArrayList();
        }

        public ApplicationBarMode Mode { get; set; }

        public IList Buttons { get; private set; }

        public IList MenuItems { get; private set; }
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }

        public event EventHandler Click;

        internal void PerformClick()
        {
            if (Click != null)
                Click(this, EventArgs.Empty);
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        /// <summary>
        /// The icon's address is ignored here, unlike the SDK, which keeps it as the button's
        /// IconUri.
        /// </summary>
        public ApplicationBarIconButton(Uri iconUri)
        {
            IsEnabled = true;
        }

        public bool IsEnabled { get; set; }
    }
}

namespace Microsoft.Phone.Tasks
{
    public class WebBrowserTask
    {
        public Uri Uri { get; set; }

        /// <summary>The phone would open its browser here; the stand-in says which page.</summary>
        public void Show()
        {
            Console.WriteLine("browser opens " + Uri);
        }
    }
}
