/*
 * Stand-in for the phone: it creates the app, shows "/MainPage.xaml" and runs the UI thread. Each
 * line of standard input is one touch, run on the UI thread:
 *   show              the page's DataContext, its app bar and its text boxes
 *   wait N            N seconds pass
 *   swipe N           the panorama brings its item N (0, 1, 2) into view
 *   type NAME TEXT    into the text box NAME, else into the DataContext's property NAME
 *   tap NAME          the app-bar button or menu item with that text, else the button NAME
 *   back              the back key; on the main page it ends the app, as does the end of input
 *
 *     http_proxy=http://127.0.0.1:8080 dotnet run --project stubs/PhoneHost
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using DALTATO.Phone;

namespace PhoneHost
{
    public static class Phone
    {
        private static readonly NavigationService frame = new NavigationService();
        private static bool ended;

        public static void Main()
        {
            new App();
            Dispatcher ui = Deployment.Current.Dispatcher;
            ui.BeginInvoke(() => frame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative)));

            Thread input = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    string touch = line.Trim();
                    if (touch.StartsWith("wait "))
                        Thread.Sleep(TimeSpan.FromSeconds(double.Parse(touch.Substring(5))));
                    else
                        ui.BeginInvoke(() => Touch(touch));
                }
                ui.BeginInvoke(() => ended = true);
            });
            input.IsBackground = true;
            input.Start();

            ui.Run(() => ended, TimeSpan.FromDays(24));
        }

        private static void Touch(string line)
        {
            string[] words = line.Split(new[] { ' ' }, 3);
            PhoneApplicationPage page = frame.Content;
            Console.WriteLine("> " + line);
            switch (words[0])
            {
                case "show":
                    Show(page.GetType().Name, page.DataContext, "");
                    if (page.ApplicationBar != null)
                    {
                        foreach (ApplicationBarIconButton button in page.ApplicationBar.Buttons)
                            Console.WriteLine("app bar button: " + button.Text + (button.IsEnabled ? "" : " (disabled)"));
                        foreach (ApplicationBarMenuItem item in page.ApplicationBar.MenuItems)
                            Console.WriteLine("app bar menu: " + item.Text);
                    }
                    foreach (FieldInfo field in Fields(page, typeof(TextBox)))
                    {
                        TextBox box = (TextBox)field.GetValue(page);
                        Console.WriteLine("text box " + field.Name + ": " + box.Text + (box.IsEnabled ? "" : " (disabled)"));
                    }
                    foreach (FieldInfo field in Fields(page, typeof(Panorama)))
                        Console.WriteLine("panorama " + field.Name + ": item " + ((Panorama)field.GetValue(page)).SelectedIndex);
                    break;
                case "swipe":
                    foreach (FieldInfo field in Fields(page, typeof(Panorama)))
                        ((Panorama)field.GetValue(page)).Swipe(int.Parse(words[1]));
                    break;
                case "type":
                    Type(page, words[1], words.Length > 2 ? words[2] : "");
                    break;
                case "tap":
                    Tap(page, line.Substring(4));
                    break;
                case "back":
                    if (frame.CanGoBack)
                        frame.GoBack();
                    else
                        ended = true;
                    break;
                default:
                    Console.WriteLine("no such touch: " + words[0]);
                    break;
            }
        }

        private static FieldInfo[] Fields(PhoneApplicationPage page, Type type)
        {
            return page.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => f.FieldType == type).ToArray();
        }

        /// <summary>A value, the properties of the app's own objects and the items of lists, nested.</summary>
        private static void Show(string name, object value, string indent)
        {
            if (value is IEnumerable && !(value is string))
            {
                Console.WriteLine(indent + name + ":");
                int i = 0;
                foreach (object item in (IEnumerable)value)
                    Show("[" + i++ + "]", item, indent + "  ");
            }
            else if (value != null && value.GetType().Namespace.StartsWith("DALTATO"))
            {
                Console.WriteLine(indent + name + ":");
                foreach (PropertyInfo property in value.GetType().GetProperties())
                    Show(property.Name, property.GetValue(value), indent + "  ");
            }
            else
                Console.WriteLine(indent + name + ": " + value);
        }

        /// <summary>As the keyboard fills a text box, or a two-way binding the DataContext's property.</summary>
        private static void Type(PhoneApplicationPage page, string name, string text)
        {
            FieldInfo field = Fields(page, typeof(TextBox)).FirstOrDefault(f => f.Name == name);
            PropertyInfo property = page.DataContext == null ? null : page.DataContext.GetType().GetProperty(name);
            if (field != null)
                ((TextBox)field.GetValue(page)).Text = text;
            else if (property != null)
                property.SetValue(page.DataContext, Convert.ChangeType(text, property.PropertyType));
            else
                Console.WriteLine("nothing to type into: " + name);
        }

        private static void Tap(PhoneApplicationPage page, string name)
        {
            ApplicationBarMenuItem item = page.ApplicationBar == null ? null
                : page.ApplicationBar.Buttons.Cast<ApplicationBarMenuItem>().Concat(page.ApplicationBar.MenuItems.Cast<ApplicationBarMenuItem>())
                    .FirstOrDefault(i => i.Text == name);
            FieldInfo field = Fields(page, typeof(Button)).FirstOrDefault(f => f.Name == name);
            if (item is ApplicationBarIconButton && !((ApplicationBarIconButton)item).IsEnabled)
                Console.WriteLine(name + " is disabled");
            else if (item != null)
                item.PerformClick();
            else if (field != null)
                ((Button)field.GetValue(page)).PerformClick();
            else
                Console.WriteLine("nothing to tap: " + name);
        }
    }
}
