/*
 * Declares picker dialogs that report the choice through callbacks rather than return values. Date
 * and time callbacks get a nullable DateTime and the number picker a nullable int. The custom
 * picker takes an untyped item list and reports a T.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ObtaRen.Utils
{
    public interface IPickerService
    {
        void ShowDatePicker(string message, DateTime currentDateTime, DateTime mindate, DateTime maxdate, Action<DateTime?> onDateTimeChangedCallback = null);
        void ShowTimePicker(string message, DateTime currentDateTime, int minuteInterval = 1, Action<DateTime?> onDateTimeChangedCallback = null);
        void ShowNumberPicker(string message, int currentNum, int minNum, int maxNum, bool isOptional, Action<int?> actionNumChangedCallback);
        void ShowCustomPicker<T>(string message, T current, IList items, bool isOptional, Action<T> actionChangedCallback);
    }
}
