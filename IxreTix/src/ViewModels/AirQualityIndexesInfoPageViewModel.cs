/*
 * View model for an info page with two commands: one goes back to the previous page through the
 * navigation service, and the other opens a fixed external web address with the device's URI
 * handler. Both commands are created once, in the constructor.
 */
using System;
using Prism.Navigation;
using IxreTix.Utils;
using Xamarin.Forms;

namespace IxreTix.ViewModels
{
    public class AirQualityIndexesInfoPageViewModel : ViewModelBase
    {
        private SafeDelegateCommand backCommand;
        private SafeDelegateCommand openEUUrlCommand;

        public AirQualityIndexesInfoPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            BackCommand = new SafeDelegateCommand(OnGoBack);
            OpenEUUrlCommand = new SafeDelegateCommand(OnOpenEUUrlCommand);
        }

        public SafeDelegateCommand BackCommand
        {
            get => backCommand;
            set
            {
                if (Equals(backCommand, value))
                {
                    return;
                }

                backCommand = value;
                OnPropertyChanged(nameof(BackCommand));
            }
        }

        public SafeDelegateCommand OpenEUUrlCommand
        {
            get => openEUUrlCommand;
            set
            {
                if (Equals(openEUUrlCommand, value))
                {
                    return;
                }

                openEUUrlCommand = value;
                OnPropertyChanged(nameof(OpenEUUrlCommand));
            }
        }

        private void OnGoBack()
        {
            // The returned task is not awaited, so the command returns before the navigation has
            // finished.
            navigationService.GoBackAsync();
        }

        private void OnOpenEUUrlCommand()
        {
            Device.OpenUri(new Uri("https://airindex.eea.europa.eu"));
        }
    }
}
