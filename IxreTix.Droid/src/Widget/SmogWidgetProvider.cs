/*
 * Base app-widget provider that draws a station's air-quality data into RemoteViews and keeps it
 * current. OnReceive records whether the broadcast came from the app, then the base dispatch
 * reaches OnUpdate. For each widget id, OnUpdate builds fresh RemoteViews and stores them and the
 * context in shared fields, then wires the tap handler and runs PerformUpdate. PerformUpdate draws
 * cached data first; unless the update is app-triggered, it then fetches fresh data and, if
 * enabled, the closest station by GPS, while an exact alarm re-broadcasts the update later.
 */
using System;
using System.Linq;
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Widget;
using Java.Lang;
using Prism;
using ObtaRen.Utils;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace IxreTix.Droid.Widget
{
    public abstract class SmogWidgetProvider : AppWidgetProvider
    {
        /// <summary>
        /// Seconds between scheduled refreshes; ScheduleUpdate multiplies this by 1000, so each
        /// alarm lands 600000 ms ahead.
        /// </summary>
        protected const int UpdateInterval = 600;
        protected string error;
        protected Context currentContext;
        protected RemoteViews remoteViews;
        /// <summary>
        /// Static, so one service instance is shared by every widget provider.
        /// </summary>
        protected static readonly Common.ISmogService smogService = new Common.OpenAirQualityService();
        /// <summary>
        /// Set in OnReceive before the base dispatch, so PerformUpdate sees the flag of the
        /// broadcast being handled now.
        /// </summary>
        protected bool appTriggered;

        protected abstract void DisplayData(Common.Models.StationAllData stationData, int height);
        protected abstract void ShowError(string message = null);
        protected abstract void HideError();
        protected abstract int GetViewId();
        protected abstract int GetLayoutId();

        public override async void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
            foreach (var id in appWidgetIds)
            {
                var options = appWidgetManager.GetAppWidgetOptions(id);
                var landscapeMode = context.Resources.Configuration.Orientation == Android.Content.Res.Orientation.Landscape;
                // Landscape uses the minimum reported height and portrait the maximum; the
                // subclasses' SetUpSize turns this value into padding through DpToPx.
                var height = options.GetInt(landscapeMode ? AppWidgetManager.OptionAppwidgetMinHeight : AppWidgetManager.OptionAppwidgetMaxHeight);

                // Ids are awaited one after another because BuildRemoteViews overwrites the shared
                // remoteViews and currentContext fields for each id.
                appWidgetManager.UpdateAppWidget(id, await BuildRemoteViews(context, height));
            }
        }

        public override void OnAppWidgetOptionsChanged(Context context, AppWidgetManager appWidgetManager, int appWidgetId, Bundle newOptions)
        {
            base.OnAppWidgetOptionsChanged(context, appWidgetManager, appWidgetId, newOptions);
            // A resize re-broadcasts an update for this id flagged as app-triggered, so the widget
            // is redrawn at its new size from cached data without a network fetch.
            RefreshWidget(context, appWidgetId);
        }

        public override void OnReceive(Context context, Intent intent)
        {
            appTriggered = intent.HasExtra("AppTriggered");
            ObtaRen.Utils.Logger.Info($"OnReceive - refreshing widget - triggered from app = {appTriggered}");
            base.OnReceive(context, intent);
        }

        protected int DpToPx(int dp)
        {
            // Uses currentContext, so it only works after BuildRemoteViews has set that field.
            return (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, dp, currentContext.Resources.DisplayMetrics);
        }

        private async System.Threading.Tasks.Task<RemoteViews> BuildRemoteViews(Context context, int height)
        {
            remoteViews = new RemoteViews(context.PackageName, GetLayoutId());
            currentContext = context;

            SetUpOnClick();
            await PerformUpdate(height);

            return remoteViews;
        }

        protected async System.Threading.Tasks.Task PerformUpdate(int height)
        {
            try
            {
                var settingsService = GetSettingsService();
                var widgetActivated = settingsService.GetSetting(SettingsKey.WidgetKey, false);

                // An inactive widget shows a prompt and schedules no alarm, so periodic refresh
                // stops until another update arrives.
                if (!widgetActivated)
                {
                    ShowError(Resources.Strings.ActivateWidget);
                    return;
                }

                ScheduleUpdate();
                var station = settingsService.GetSetting<Common.Models.StationAllData>(SettingsKey.StationDataKey, null);

                if (station == null)
                {
                    ShowError();
                    return;
                }

                DisplayData(station, height);

                // App-triggered updates stop here, after redrawing cached data and clearing the
                // error panel.
                if (appTriggered)
                {
                    ObtaRen.Utils.Logger.Info("Updated from application - skipping refresh...");
                    HideError();
                    return;
                }

                await LoadData(station.Station, settingsService, height);

                if (settingsService.GetSetting(SettingsKey.GpsKey, false))
                {
                    await RefreshStationUsingGps(station.Station, settingsService, height);
                }
            }
            catch
            {
                // Any exception from settings, network or drawing ends in the generic error view.
                ShowError();
            }
        }

        private async System.Threading.Tasks.Task LoadData(Common.Models.Station station, ISettingsService settingsService, int height)
        {
            if (station == null)
            {
                return;
            }

            // The error panel is hidden before the connectivity check, so when offline the cached
            // data drawn earlier stays visible.
            HideError();
            var connectivity = new Services.ConnectivityService();

            if (!connectivity.HasInternetConnection)
            {
                return;
            }

            var stationData = await smogService.GetAllData(station);

            if (stationData?.Data == null || !stationData.Data.Any())
            {
                ShowError();
                return;
            }

            // Fresh data is saved before drawing so the next cached redraw uses it.
            settingsService.SetSetting(SettingsKey.StationDataKey, stationData);
            DisplayData(stationData, height);
        }

        private async System.Threading.Tasks.Task RefreshStationUsingGps(Common.Models.Station currentStation, ISettingsService settingsService, int height)
        {
            var station = await smogService.GetClosestStation();

            if (station != null)
            {
                // Only a different closest station triggers a second load; a null result or the
                // same id keeps the data just loaded.
                if (station.Id != currentStation?.Id)
                {
                    await LoadData(station, settingsService, height);
                }
            }
        }

        private void SetUpOnClick()
        {
            // Tapping the widget's root view opens MainActivity.
            var intent = new Intent(currentContext, Class.FromType(typeof(MainActivity)));
            var pendingIntent = PendingIntent.GetActivity(currentContext, 0, intent, PendingIntentFlags.UpdateCurrent);
            remoteViews.SetOnClickPendingIntent(GetViewId(), pendingIntent);
        }

        private void ScheduleUpdate()
        {
            var triggerAtMillis = JavaSystem.CurrentTimeMillis() + (UpdateInterval * 1000);
            // Scheduling again with an equal PendingIntent replaces the pending alarm, so each
            // update pushes the next refresh ten minutes further.
            AlarmManager.FromContext(currentContext).SetExact(AlarmType.Rtc, triggerAtMillis, GetUpdateWidgetIntent());
        }

        private PendingIntent GetUpdateWidgetIntent()
        {
            var type = Class.FromType(GetType());
            // Collects the ids of every instance of this concrete widget class, so one alarm
            // refreshes all of them.
            var ids = AppWidgetManager.GetInstance(currentContext).GetAppWidgetIds(new ComponentName(currentContext, type));

            var intent = new Intent(currentContext, type);
            intent.SetAction(AppWidgetManager.ActionAppwidgetUpdate);
            intent.PutExtra(AppWidgetManager.ExtraAppwidgetIds, ids);

            return PendingIntent.GetBroadcast(currentContext, 0, intent, PendingIntentFlags.UpdateCurrent);
        }

        private ISettingsService GetSettingsService()
        {
            var app = Application.Current as App;
            // Falls back to a new SettingsService over a new FileSystem when the Forms app or its
            // container is not available.
            return (app?.Container?.Resolve(typeof(ISettingsService)) as ISettingsService) ?? new SettingsService(new FileSystem());
        }

        private void RefreshWidget(Context context, int appWidgetId)
        {
            var intent = new Intent(context, GetType());
            intent.SetAction(AppWidgetManager.ActionAppwidgetUpdate);
            intent.PutExtra(AppWidgetManager.ExtraAppwidgetIds, new int[] { appWidgetId });
            intent.PutExtra("AppTriggered", true);
            context.SendBroadcast(intent);
        }
    }
}
