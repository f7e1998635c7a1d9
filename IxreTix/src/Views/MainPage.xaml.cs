/*
 * Builds the main page, swapping in a tablet gauge view on tablets and, on Android, adding a
 * factory image header whose height and top margin are recomputed on each size change. A static
 * field remembers the last subscribed page, so a newly built page first drops the older page's
 * OnDestroyed subscription; that message clears the header image.
 */
using System;
using ObtaRen.Utils;
using Xamarin.Forms;

namespace IxreTix.Views
{
    public partial class MainPage : ContentPage
    {
        Image androidHeader;
        /// <summary>
        /// Shared by all instances; holds the page that last subscribed to OnDestroyed.
        /// </summary>
        static object subscriber;

        public MainPage()
        {
            InitializeComponent();

            if (Device.Idiom == TargetIdiom.Tablet)
            {
                headerRow.Height = new GridLength(Device.RuntimePlatform == Device.Android ? 240 : 280);
                gaugePlaceholder.Children.Clear();
                gaugePlaceholder.Children.Add(new Controls.GaugesTabletView());
            }

            if (Device.RuntimePlatform == Device.Android)
            {
                if (subscriber != null)
                {
                    Logger.Info("Unsubscribed old reference");
                    MessagingCenter.Unsubscribe<object>(subscriber, NotificationsKey.OnDestroyed);
                }

                MessagingCenter.Subscribe<object>(this, NotificationsKey.OnDestroyed, OnDestroyed);
                subscriber = this;

                androidHeader = new Image
                {
                    Source = ImageSource.FromFile("factory.png"),
                    Aspect = Aspect.AspectFill
                };

                factoryImage.Content = androidHeader;

                // Sizes the header once now, then again on every size change.
                SetUpAndroidHeader(this, EventArgs.Empty);
                SizeChanged += SetUpAndroidHeader;
            }
        }

        private void OnDestroyed(object sender)
        {
            factoryImage.Content = null;
        }

        private void SetUpAndroidHeader(object sender, EventArgs e)
        {
            var width = Content.Width;
            var height = Content.Height;
            var factoryHeight = 0.625 * width;

            var headerRowHeight = Device.Idiom == TargetIdiom.Tablet
                ? 240d
                : 5d / 21 * height;

            androidHeader.HeightRequest = factoryHeight;
            // Example: width 400 gives an image height of 250, and phone height 840 gives a row
            // height of 200, so the top margin is -50.
            androidHeader.Margin = new Thickness(0, headerRowHeight - factoryHeight, 0, 0);
        }
    }
}
