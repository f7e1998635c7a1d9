/*
 * View model for the air quality detail page. On first arrival it reads the quality label and
 * numeric index from the navigation parameters, derives a colour from the index and a description
 * from the label, and requests a white status bar. Coming back to the page keeps the values
 * already shown. Two commands open the index and norms info pages and share the CanNavigateCmd
 * gate, which each clears when used and OnNavigatedTo sets again. BackCommand requests a black
 * status bar before going back.
 */
using Prism.Commands;
using Prism.Navigation;
using IxreTix.Helpers;
using IxreTix.Resources;
using IxreTix.Utils;
using ObtaRen.Utils;
using Xamarin.Forms;

namespace IxreTix.ViewModels
{
    public class AirQualityPageViewModel : ViewModelBase
    {
        private string airQuality;
        private int? airQualityIndex;
        private string description;
        private Color airQualityColor;
        /// <summary>
        /// Starts true so both info commands are enabled before any navigation has happened.
        /// </summary>
        private bool canNavigateCmd = true;
        
        private SafeDelegateCommand backCommand;
        private DelegateCommand openIndexInfoPageCommand;
        private DelegateCommand openNormInfoPageCommand;

        public AirQualityPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            BackCommand = new SafeDelegateCommand(OnGoBack);
            // ObservesCanExecute re-evaluates CanExecute each time CanNavigateCmd raises
            // PropertyChanged, which is why its setter must send that notification.
            OpenIndexInfoPageCommand = new DelegateCommand(OnOpenIndexInfoPageCommand).ObservesCanExecute(() => CanNavigateCmd);
            OpenNormInfoPageCommand = new DelegateCommand(OnOpenNormInfoPageCommand).ObservesCanExecute(() => CanNavigateCmd);
        }

        public string AirQuality
        {
            get => airQuality;
            set
            {
                if (string.Equals(airQuality, value))
                {
                    return;
                }

                airQuality = value;
                OnPropertyChanged(nameof(AirQuality));
            }
        }

        public int? AirQualityIndex
        {
            get => airQualityIndex;
            set
            {
                if (airQualityIndex == value)
                {
                    return;
                }

                airQualityIndex = value;
                OnPropertyChanged(nameof(AirQualityIndex));
            }
        }

        public string Description
        {
            get => description;
            set
            {
                if (string.Equals(description, value))
                {
                    return;
                }

                description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public Color AirQualityColor
        {
            get => airQualityColor;
            set
            {
                if (airQualityColor == value)
                {
                    return;
                }

                airQualityColor = value;
                OnPropertyChanged(nameof(AirQualityColor));
            }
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

        public DelegateCommand OpenIndexInfoPageCommand
        {
            get => openIndexInfoPageCommand;
            set
            {
                if (Equals(openIndexInfoPageCommand, value))
                {
                    return;
                }

                openIndexInfoPageCommand = value;
                OnPropertyChanged(nameof(OpenIndexInfoPageCommand));
            }
        }

        public DelegateCommand OpenNormInfoPageCommand
        {
            get => openNormInfoPageCommand;
            set
            {
                if (Equals(openNormInfoPageCommand, value))
                {
                    return;
                }

                openNormInfoPageCommand = value;
                OnPropertyChanged(nameof(OpenNormInfoPageCommand));
            }
        }

        /// <summary>
        /// iOS does not lock acction other way so command still can be pressed multiple times and it does not work properly
        /// </summary>
        public bool CanNavigateCmd
        {
            // On iOS the getter always returns true, so setting false still raises the
            // notification but never disables the commands. On other platforms it returns the
            // stored field.
            get => Device.RuntimePlatform == Device.iOS || canNavigateCmd;
            set
            {
                if (canNavigateCmd == value)
                {
                    return;
                }

                canNavigateCmd = value;
                OnPropertyChanged(nameof(CanNavigateCmd));
            }
        }

        public override void OnNavigatingTo(NavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);
            
            // Returning from an info page keeps the current values and skips the white status bar
            // message.
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                return;
            }
            
            AirQuality = parameters["airQuality"] as string;
            // as int? gives null when the value is null or is not a boxed int, for example a boxed
            // long or the string "3". The null index is then passed on to the colour helper.
            AirQualityIndex = parameters["airQualityIndex"] as int?;
            AirQualityColor = ColorHelper.ColorForAirQuality(AirQualityIndex);
            Description = GetAirQualityDescription(AirQuality);
            
            MessagingCenter.Send((object)this, NotificationsKey.WhiteStatusBar);
        }

        public override void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Re-enables the info commands whenever this page is shown, including after returning
            // from one of them.
            CanNavigateCmd = true;
        }

        private string GetAirQualityDescription(string airQuality)
        {
            // Matching is exact and case-sensitive against the lowercased resource texts, so the
            // label must already be lowercase. For example, if Strings.Good were "Good", only
            // "good" would match.
            if (airQuality == Strings.VeryGood.ToLower())
            {
                return Strings.VeryGoodDesc;
            }
            if (airQuality == Strings.Good.ToLower())
            {
                return Strings.GoodDesc;
            }
            if (airQuality == Strings.Moderate.ToLower())
            {
                return Strings.ModerateDesc;
            }
            if (airQuality == Strings.Unhealthy.ToLower())
            {
                return Strings.UnhealthyDesc;
            }
            if (airQuality == Strings.VeryUnhealthy.ToLower())
            {
                return Strings.VeryUnhealthyDesc;
            }
            if (airQuality == Strings.Hazardous.ToLower())
            {
                return Strings.HazardousDesc;
            }
            
            // Reached for null or for any label that matches none of the checks above.
            return Strings.NoIndexDesc;
        }

        private void OnGoBack()
        {
            MessagingCenter.Send((object)this, NotificationsKey.BlackStatusBar);
            // The task is not awaited, so any navigation failure is not observed here.
            navigationService.GoBackAsync();
        }

        private void OnOpenNormInfoPageCommand()
        {
            // The flag is cleared before NavigateAsync, which disables both info commands, not
            // just this one. The analytics event is logged without waiting for the navigation to
            // finish.
            CanNavigateCmd = false;
            navigationService.NavigateAsync("AirQualityNormsInfoPage");
            analyticsService.LogEvent(AnalyticsEvents.NormsOpenedFromInfo);
        }

        private void OnOpenIndexInfoPageCommand()
        {
            CanNavigateCmd = false;
            navigationService.NavigateAsync("AirQualityIndexesInfoPage");
            analyticsService.LogEvent(AnalyticsEvents.AirQualityIndexesOpenedFromInfo);
        }
    }
}
