/*
 * View model for a norms info page that can go back or open whatever URL the view passes as the
 * command parameter. If it was reached with a fromMainScreen parameter, it sends a MessagingCenter
 * request for a white status bar on arrival and for a black one when leaving; otherwise it sends
 * neither. The leave handlers rely on the flag that OnNavigatingTo stores.
 */
using System;
using Prism.Navigation;
using IxreTix.Utils;
using Xamarin.Forms;

namespace IxreTix.ViewModels
{
    public class AirQualityNormsInfoPageViewModel : ViewModelBase
    {
        private bool fromMainScreen;
        private SafeDelegateCommand backCommand;
        private SafeDelegateCommand<string> openUrlCommand;
        
        public AirQualityNormsInfoPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            BackCommand = new SafeDelegateCommand(OnGoBack);
            OpenUrlCommand = new SafeDelegateCommand<string>(OnOpenUrl);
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

        public SafeDelegateCommand<string> OpenUrlCommand
        {
            get => openUrlCommand;
            set
            {
                if (Equals(openUrlCommand, value))
                {
                    return;
                }

                openUrlCommand = value;
                OnPropertyChanged(nameof(OpenUrlCommand));
            }
        }

        public override void OnNavigatingTo(NavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);
            // Only the presence of the key counts, so its value is ignored even when it is false
            // or null.
            fromMainScreen = parameters.ContainsKey("fromMainScreen");

            if (fromMainScreen)
            {
                MessagingCenter.Send((object)this, NotificationsKey.WhiteStatusBar);
            }
        }
        
        public override void OnNavigatedFrom(NavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            
            // This runs on any departure, including ones that do not go through BackCommand, so
            // the black status bar request is sent then as well.
            if (fromMainScreen)
            {
                MessagingCenter.Send((object)this, NotificationsKey.BlackStatusBar);
            }
        }
        
        private void OnGoBack()
        {
            navigationService.GoBackAsync();

            if (fromMainScreen)
            {
                MessagingCenter.Send((object)this, NotificationsKey.BlackStatusBar);
            }
        }

        private void OnOpenUrl(string url)
        {
            // new Uri throws for null or for text that is not an absolute URI, such as a bare
            // path.
            Device.OpenUri(new Uri(url));
        }
    }
}
