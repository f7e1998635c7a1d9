/*
 * Shows native Android dialogs for choosing a date, a time, a number or an item from a list, and
 * passes the choice back through a callback. If the user cancels, the date and time pickers report
 * null. The list picker reports default(T) or the current value, depending on isOptional. The
 * number picker turns its range into a list and reuses the list picker, which shows a NumberPicker
 * of display strings whose selected index maps back into the original items.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.Views.InputMethods;
using Android.Views;
using Java.Lang.Reflect;
using Java.Util;
using IxreTix.Resources;
using ObtaRen.Utils;
using Field = Java.Lang.Reflect.Field;
using DialogResult = Android.App.Result;
using Math = System.Math;
using Android.Text.Format;
using Android.Graphics;
using Android.Graphics.Drawables;
using Color = Xamarin.Forms.Color;
using Xamarin.Forms.Platform.Android;

namespace IxreTix.Droid.Services
{
    public class PickerService : IPickerService
    {
        public void ShowDatePicker(string message, DateTime currentDateTime, DateTime mindate, DateTime maxdate,
            Action<DateTime?> onDateTimeChangedCallback = null)
        {
            // Setting a date passes it to the callback, and cancelling the dialog passes null.
            var picker = new CustomDatePickerDialog(MainActivity.Current, (o, e) => { onDateTimeChangedCallback?.Invoke(e.Date); },
                currentDateTime.Year, currentDateTime.Month, currentDateTime.Day, message);
            picker.CancelEvent += (sender, e) => { onDateTimeChangedCallback?.Invoke(null); };

            var minCalendar = Calendar.Instance;
            // Java Calendar months are zero-based, hence the −1; March (3) becomes 2.
            // Calendar.Instance starts at the current time, and only the date fields are replaced
            // here.
            minCalendar.Set(mindate.Year, mindate.Month - 1, mindate.Day);

            var maxCalendar = Calendar.Instance;
            // The maximum is set to 23:59:59 on its day so that the whole last day can still be
            // selected.
            maxCalendar.Set(maxdate.Year, maxdate.Month - 1, maxdate.Day, 23, 59, 59);

            picker.DatePicker.MinDate = minCalendar.TimeInMillis;
            picker.DatePicker.MaxDate = maxCalendar.TimeInMillis;
            picker.UpdateDate(currentDateTime);
            // The title is set after UpdateDate; the dialog subclass restores it after each change
            // the user makes.
            picker.SetTitle(message);
            picker.Show();
        }

        public void ShowTimePicker(string message, DateTime currentDateTime, int minuteInterval = 1, Action<DateTime?> onDateTimeChangedCallback = null)
        {
            // The chosen time is always placed on today's date, not on currentDateTime's date. For
            // example, picking 14:30 gives today at 14:30:00.
            var now = DateTime.Today;
            var picker = new TimePickerDialog(MainActivity.Current, (o, e) =>
                onDateTimeChangedCallback?.Invoke(new DateTime(now.Year, now.Month, now.Day, e.HourOfDay, e.Minute, 0)),
                currentDateTime.Hour, currentDateTime.Minute, DateFormat.Is24HourFormat(MainActivity.Current));
            picker.CancelEvent += (sender, e) => { onDateTimeChangedCallback?.Invoke(null); };
            picker.SetTitle(message);
            picker.Show();
        }

        public void ShowNumberPicker(string message, int currentNum, int minNum, int maxNum, bool isOptional,
            Action<int?> actionNumChangedCallback)
        {
            // Count is maxNum − minNum + 1, so 5..8 gives [5, 6, 7, 8]; a count below zero makes
            // Enumerable.Range throw.
            var data = Enumerable.Range(minNum, maxNum - minNum + 1).ToList();
            // A List<int> is passed with T = int?, which works because a boxed int? holding a
            // value boxes as an int, both for IndexOf and for the cast back.
            ShowCustomPicker<int?>(message, currentNum, data, isOptional, actionNumChangedCallback);
        }

        public void ShowCustomPicker<T>(string message, T current, System.Collections.IList items, bool isOptional,
            Action<T> actionChangedCallback)
        {
            var list = new List<string>();
            foreach (var x in items)
            {
                if (x is Enum)
                    list.Add(((Enum)x).ToString());
                else
                    list.Add(x.ToString());
            }

            var contextThemeWrapper = new ContextThemeWrapper(MainActivity.Current, Resource.Style.GrayPickerTextAppearanceTheme);
            var builder = new AlertDialog.Builder(MainActivity.Current, Resource.Style.AlertDialog);

            // The picker runs over indexes into the display list. If current is not among the
            // items, IndexOf returns −1 and Max clamps the start to the first item.
            var picker = new NumberPicker(contextThemeWrapper)
            {
                MinValue = 0,
                MaxValue = list.Count - 1,
                Value = Math.Max(0, items.IndexOf(current))
            };

            // Blocking descendant focus stops the picker's inner text field from taking focus and
            // bringing up the keyboard.
            picker.DescendantFocusability = DescendantFocusability.BlockDescendants;
            picker.ShowDividers = Android.Widget.ShowDividers.None;
            picker.DividerPadding = 0;

            picker.SetDisplayedValues(list.ToArray());
            // The divider colour can only be changed through reflection here, which
            // SetDividerColor handles.
            SetDividerColor(picker, Color.FromHex("#f0f0f0").ToAndroid());

            builder.SetPositiveButton(IxreTix.Resources.Strings.Ok.ToUpper(), (sender, e) =>
            {
                var index = picker.Value;
                // The display list was built in the same order as items, so the picker's index
                // selects the matching original item.
                T value = (T)items[index];
                actionChangedCallback?.Invoke(value);
            });

            // On cancel, an optional picker reports default(T), which is null for int?; otherwise
            // it reports the value it started with.
            builder.SetNegativeButton(IxreTix.Resources.Strings.Cancel.ToUpper(), (sender, e) => actionChangedCallback?.Invoke(isOptional ? default(T) : current));
            builder.SetTitle(message);
            // A non-cancelable dialog closes only through its two buttons, so the callback always
            // receives a result.
            builder.SetCancelable(false);

            builder.SetView(picker);
            builder.Show();
        }

        /// <summary>
        /// Writes NumberPicker's private mSelectionDivider field through Java reflection. If the
        /// field is missing or the write fails, the exception is swallowed and the default divider
        /// stays.
        /// </summary>
        private void SetDividerColor(NumberPicker picker, Android.Graphics.Color color)
        {
            try
            {
                Field[] fields = Java.Lang.Class.FromType(typeof(NumberPicker)).GetDeclaredFields();
                foreach (var pf in fields)
                {
                    if (pf.Name == "mSelectionDivider")
                    {
                        pf.Accessible = true;
                        ColorDrawable colorDrawable = new ColorDrawable(color);
                        pf.Set(picker, colorDrawable);
                        break;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// A date dialog whose title stays as the given text: after each date change it applies the
        /// stored title again over whatever the base handling set.
        /// </summary>
        private class CustomDatePickerDialog : DatePickerDialog
        {
            private readonly string title;

            public CustomDatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int month, int day, string title)
                : base(context, callBack, year, month, day)
            {
                this.title = title;
            }

            public override void OnDateChanged(DatePicker view, int year, int month, int dayOfMonth)
            {
                base.OnDateChanged(view, year, month, dayOfMonth);
                this.SetTitle(title);
            }
        }
    }
}
