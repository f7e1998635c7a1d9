/*
 * Sends screen views and custom events to Firebase Analytics, always using the current main
 * activity as context. The overloads without a dictionary forward to the dictionary overload,
 * which copies the string pairs into a Bundle. LogNavigation sets the current screen and then logs
 * a "screen_displayed" event. Errors raised while sending an event are caught and logged.
 */
using Android.OS;
using Firebase.Analytics;
using System;
using System.Collections.Generic;
using ObtaRen.Utils;

namespace IxreTix.Droid.Services
{
    public class AnalyticsService : IAnalyticsService
    {
        public void LogNavigation(string screenName)
        {
            var activity = MainActivity.Current;
            // The screen class is the screen name plus "Page", so "Home" gives "HomePage".
            FirebaseAnalytics.GetInstance(activity).SetCurrentScreen(activity, screenName, $"{screenName}Page");
            LogEvent("screen_displayed", new Dictionary<string, string>
            {
                { "Screen", screenName }
            });
        }

        public void LogEvent(string eventId)
        {
            // A null dictionary makes the overload below send an empty Bundle.
            LogEvent(eventId, null);
        }

        public void LogEvent(string eventId, string paramName, string value)
        {
            LogEvent(eventId, new Dictionary<string, string>
            {
                { paramName, value }
            });
        }

        public void LogEvent(string eventId, IDictionary<string, string> parameters)
        {
            try
            {
                var firebase = FirebaseAnalytics.GetInstance(MainActivity.Current);

                // Without an instance the event is dropped with only a debug message.
                if (firebase == null)
                {
                    Logger.Debug("Analytics not created");
                    return;
                }

                if (parameters == null)
                {
                    firebase.LogEvent(eventId, new Bundle());
                    return;
                }

                var bundle = new Bundle();
                // Every value is stored as a string under its key.
                foreach (var param in parameters)
                    bundle.PutString(param.Key, param.Value);

                firebase.LogEvent(eventId, bundle);
            }
            catch (Exception e)
            {
                Logger.Error("Google analytics error", e);
            }
        }
    }
}
