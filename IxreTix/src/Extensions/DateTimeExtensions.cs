/*
 * Maps a nullable DateTime to a TimeDto of its hour and minute, dropping the date and seconds;
 * null gives null.
 */
using System;
using Common.Models;

namespace IxreTix.Extensions
{
    public static class DateTimeExtensions
    {
        public static TimeDto ToTimeDto(this DateTime? date)
        {
            if (date == null)
                return null;

            return new TimeDto
            {
                Hour = date.Value.Hour,
                Minute = date.Value.Minute
            };
        }
    }
}
