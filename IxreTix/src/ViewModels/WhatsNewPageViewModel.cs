/*
 * Backs the modal What's New page. Through MessagingCenter it requests a white status bar while
 * the page opens and a black one when it closes. It records one analytics event for how the user
 * left: Back logs a skip, and the three feedback commands log their own reaction. All four
 * commands go through GoBack, which marks the page as clicked, and OnNavigatedFrom logs a skip
 * only when none of them ran, so leaving by other means is also counted.
 */
using Prism.Navigation;
using System;
using ObtaRen.Utils;
using Xamarin.Forms;

namespace IxreTix.ViewModels
{
    public class WhatsNewPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Set by GoBack and never cleared. It keeps OnNavigatedFrom from logging a second
        /// SkipWhatsNew after a command has already logged its event.
        /// </summary>
        bool clicked;
        private Utils.SafeDelegateCommand _backCommand;
        public Utils.SafeDelegateCommand BackCommand
        {
            get { return _backCommand; }
            set { if (object.Equals(_backCommand, value)) return; _backCommand = value; OnPropertyChanged(nameof(BackCommand)); }
        }
        private Utils.SafeDelegateCommand _thumbsUpCommand;
        public Utils.SafeDelegateCommand ThumbsUpCommand
        {
            get { return _thumbsUpCommand; }
            set { if (object.Equals(_thumbsUpCommand, value)) return; _thumbsUpCommand = value; OnPropertyChanged(nameof(ThumbsUpCommand)); }
        }

        private Utils.SafeDelegateCommand _thumbsDownCommand;
        public Utils.SafeDelegateCommand ThumbsDownCommand
        {
            get { return _thumbsDownCommand; }
            set { if (object.Equals(_thumbsDownCommand, value)) return; _thumbsDownCommand = value; OnPropertyChanged(nameof(ThumbsDownCommand)); }
        }

        private Utils.SafeDelegateCommand _loveItCommand;
        public Utils.SafeDelegateCommand LoveItCommand
        {
            get { return _loveItCommand; }
            set { if (object.Equals(_loveItCommand, value)) return; _loveItCommand = value; OnPropertyChanged(nameof(LoveItCommand)); }
        }

        public WhatsNewPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            BackCommand = new Utils.SafeDelegateCommand(OnGoBack);
            ThumbsUpCommand = new Utils.SafeDelegateCommand(OnThumbsUpCommand);
            ThumbsDownCommand = new Utils.SafeDelegateCommand(OnThumbsDownCommand);
            LoveItCommand = new Utils.SafeDelegateCommand(OnLoveItCommand);
        }

        public override void OnNavigatingTo(NavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);
            MessagingCenter.Send<Object>(this, NotificationsKey.WhiteStatusBar);
        }

        public override void OnNavigatedFrom(NavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            // The black status bar is requested here as well as in GoBack, so it is restored
            // however the page is left.
            MessagingCenter.Send<Object>(this, NotificationsKey.BlackStatusBar);

            if (!clicked)
                analyticsService.LogEvent(AnalyticsEvents.SkipWhatsNew);
        }

        private void OnGoBack()
        {
            analyticsService.LogEvent(AnalyticsEvents.SkipWhatsNew);
            GoBack();
        }

        /// <summary>
        /// clicked is set before the back navigation starts, so that OnNavigatedFrom, which that
        /// navigation triggers, finds it already true.
        /// </summary>
        private void GoBack()
        {
            clicked = true;
            navigationService.GoBackAsync(useModalNavigation: true);
            MessagingCenter.Send<Object>(this, NotificationsKey.BlackStatusBar);
        }

        private void OnThumbsUpCommand()
        {
            analyticsService.LogEvent(AnalyticsEvents.LikeIt);
            GoBack();
        }

        private void OnThumbsDownCommand()
        {
            analyticsService.LogEvent(AnalyticsEvents.DontLikeIt);
            GoBack();
        }

        private void OnLoveItCommand()
        {
            analyticsService.LogEvent(AnalyticsEvents.LoveIt);
            GoBack();
        }
    }
}
