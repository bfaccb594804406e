/*
 * The settings page: shows the stored settings through a SettingViewModel and stores what the user
 * changed when the page is left.
 */
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using DALTATO.Phone.ViewModels;

namespace DALTATO.Phone.View
{
    public class SettingPage : PhoneApplicationPage
    {
        private SettingViewModel viewModel = new SettingViewModel();

        public SettingPage()
        {
            this.DataContext = viewModel;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            viewModel.Load();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            viewModel.Save();
            base.OnNavigatedFrom(e);
        }
    }
}
