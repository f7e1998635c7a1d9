/*
 * Carries a user's alert choice: AlertType, AirQualityTreshold, and three nullable alert times.
 */
using System;

namespace Common.Models
{
    public class NotificationSettings
    {
        public AlertType AlertType { get; set; }
        public DateTime? FirstAlert { get; set; }
        public DateTime? SecondAlert { get; set; }
        public DateTime? ThirdAlert { get; set; }
        public int AirQualityTreshold { get; set; }
    }
}
