/*
 * Backs a modal page for editing notification settings, where the caller passes in a
 * NotificationSettings object and a save command and the page edits that object in place. The
 * three alert commands all route through SetAlertType, which writes the chosen type to the model
 * and keeps three mutually exclusive flags in step. The air quality threshold is shown as one of
 * five lowercase labels and is written back to the model as a 1-based number by the
 * OnPropertyChanged override. The status bar is switched to white on arrival and back to black
 * when the back command runs.
 */
using System;
using System.Collections.Generic;
using Common.Models;
using Prism.Commands;
using Prism.Navigation;
using IxreTix.Resources;
using IxreTix.Utils;
using ObtaRen.Utils;
using Xamarin.Forms;

namespace IxreTix.ViewModels
{
    public class NotificationSettingsPageViewModel : ViewModelBase
    {
        private SafeDelegateCommand _backCommand;
        private DelegateCommand _threeTimesAlertCommand;
        private DelegateCommand _adHocAlertCommand;
        private DelegateCommand _adHocExtendedAlertCommand;
        private SafeDelegateCommand<NotificationSettings> _saveCommand;
        private NotificationSettings _notificationSettings;
        /// <summary>
        /// Labels in threshold order; a label's position plus one is the number stored in
        /// NotificationSettings.AirQualityTreshold, so reordering this list changes the meaning of
        /// stored values.
        /// </summary>
        private List<string> _airQualityIndexes;
        private string _airQualityTreshold;
        private bool _isAdHocAlert;
        private bool _isAdHocExtendedAlert;
        private bool _isThreeTimesAlert;

        private readonly IProgressService progressService;

        public NotificationSettingsPageViewModel(INavigationService navigationService, IProgressService progressService) : base(navigationService)
        {
            this.progressService = progressService;
            BackCommand = new SafeDelegateCommand(OnBack);
            ThreeTimesAlertCommand = new DelegateCommand(() => SetAlertType(AlertType.ThreeTimesADay));
            AdHocAlertCommand = new DelegateCommand(() => SetAlertType(AlertType.AdHoc));
            AdHocExtendedAlertCommand = new DelegateCommand(() => SetAlertType(AlertType.AdHocExtended));
            // Set before any navigation so the threshold and alert-type handlers have an object to
            // write to; OnNavigatingTo replaces it with the caller's instance.
            NotificationSettings = new NotificationSettings();
            // Five entries, so a stored threshold of 1 maps to the first label and 5 to the last.
            AirQualityIndexes = new List<string> {
                Strings.Good.ToLower(),
                Strings.Moderate.ToLower(),
                Strings.Unhealthy.ToLower(),
                Strings.VeryUnhealthy.ToLower(),
                Strings.Hazardous.ToLower(),
            };
        }

        /// <summary>
        /// Each setter below returns early when the value is unchanged, so no change notification
        /// is raised for a repeated assignment.
        /// </summary>
        public SafeDelegateCommand BackCommand
        {
            get => _backCommand;
            set
            {
                if (Equals(_backCommand, value))
                {
                    return;
                }

                _backCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand ThreeTimesAlertCommand
        {
            get => _threeTimesAlertCommand;
            set
            {
                if (Equals(_threeTimesAlertCommand, value))
                {
                    return;
                }

                _threeTimesAlertCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand AdHocAlertCommand
        {
            get => _adHocAlertCommand;
            set
            {
                if (Equals(_adHocAlertCommand, value))
                {
                    return;
                }

                _adHocAlertCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand AdHocExtendedAlertCommand
        {
            get => _adHocExtendedAlertCommand;
            set
            {
                if (Equals(_adHocExtendedAlertCommand, value))
                {
                    return;
                }

                _adHocExtendedAlertCommand = value;
                OnPropertyChanged();
            }
        }

        public SafeDelegateCommand<NotificationSettings> SaveCommand
        {
            get => _saveCommand;
            set
            {
                if (Equals(_saveCommand, value))
                {
                    return;
                }

                _saveCommand = value;
                OnPropertyChanged();
            }
        }

        public NotificationSettings NotificationSettings
        {
            get => _notificationSettings;
            set
            {
                if (Equals(_notificationSettings, value))
                {
                    return;
                }

                _notificationSettings = value;
                OnPropertyChanged();
            }
        }

        public List<string> AirQualityIndexes
        {
            get => _airQualityIndexes;
            set
            {
                if (Equals(_airQualityIndexes, value))
                {
                    return;
                }

                _airQualityIndexes = value;
                OnPropertyChanged();
            }
        }

        public string AirQualityTreshold
        {
            get => _airQualityTreshold;
            set
            {
                if (string.Equals(_airQualityTreshold, value, StringComparison.Ordinal))
                {
                    return;
                }

                _airQualityTreshold = value;
                OnPropertyChanged();
            }
        }

        public bool IsAdHocAlert
        {
            get => _isAdHocAlert;
            set
            {
                if (_isAdHocAlert == value)
                {
                    return;
                }

                _isAdHocAlert = value;
                OnPropertyChanged();
            }
        }

        public bool IsAdHocExtendedAlert
        {
            get => _isAdHocExtendedAlert;
            set
            {
                if (_isAdHocExtendedAlert == value)
                {
                    return;
                }

                _isAdHocExtendedAlert = value;
                OnPropertyChanged();
            }
        }

        public bool IsThreeTimesAlert
        {
            get => _isThreeTimesAlert;
            set
            {
                if (_isThreeTimesAlert == value)
                {
                    return;
                }

                _isThreeTimesAlert = value;
                OnPropertyChanged();
            }
        }

        public override void OnNavigatingTo(NavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);

            MessagingCenter.Send<object>(this, NotificationsKey.WhiteStatusBar);

            // The page writes straight into the caller's object, so its edits are visible to
            // whoever passed it in even before SaveCommand runs.
            NotificationSettings = (NotificationSettings) parameters["notificationSettings"];
            // The save command comes from the caller and is only exposed for binding; nothing in
            // this view model executes it.
            SaveCommand = (SafeDelegateCommand<NotificationSettings>) parameters["saveCommand"];
            // The stored threshold must be between 1 and 5, or the index falls outside the list
            // and this throws. Example: a stored 3 selects the third label, and the resulting
            // change notification writes 3 back through the override below.
            AirQualityTreshold = AirQualityIndexes[NotificationSettings.AirQualityTreshold - 1];

            // Brings the three flags in line with the alert type that was loaded.
            SetAlertType(NotificationSettings.AlertType);
        }

        public override void OnDisappearing()
        {
            // Hides any progress indicator still showing when the page goes away.
            progressService.HideIndicator();
            base.OnDisappearing();
        }

        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            if (args.PropertyName == nameof(AirQualityTreshold))
            {
                // Converts the chosen label back to its 1-based number, e.g. the fourth label
                // stores 4; a string not in the list makes IndexOf return -1 and stores 0.
                NotificationSettings.AirQualityTreshold = AirQualityIndexes.IndexOf(AirQualityTreshold) + 1;
            }
        }

        private void OnBack()
        {
            MessagingCenter.Send<object>(this, NotificationsKey.BlackStatusBar);
            // The navigation task is discarded, so this returns before the page has closed.
            _ = navigationService.GoBackAsync(useModalNavigation: true);
        }

        private void SetAlertType(AlertType alertType)
        {
            NotificationSettings.AlertType = alertType;
            // Exactly one flag ends up true for the three known types; any other value leaves all
            // three false.
            IsAdHocAlert = alertType == AlertType.AdHoc;
            IsAdHocExtendedAlert = alertType == AlertType.AdHocExtended;
            IsThreeTimesAlert = alertType == AlertType.ThreeTimesADay;
        }
    }
}
