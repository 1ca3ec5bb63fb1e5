/*
 * Schedules and cancels a repeating wake-up alarm whose broadcast reaches CronJobsReceiver, and is
 * registered as a Xamarin.Forms dependency. ScheduleCronJobs asks CronJobs for the first run time
 * and for the interval in days, converts both to milliseconds and hands them to AlarmManager.
 * CancelCronJobs removes that alarm again.
 */
using System;
using Android.App;
using Android.Content;
using VelneNia.DataAccessLayer;
using VelneNia.DependencyInterfaces;
using Java.Util;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(Shared.DependencyServices.CronJobsService))]

namespace Shared.DependencyServices
{
    public class CronJobsService : ICronJobsService
    {
        private long GetCronJobsNextSchedule()
        {
            DateTime nextSchedule = CronJobs.GetCronJobsNextSchedule();

            Java.Util.Calendar calendar = Java.Util.Calendar.Instance;
            calendar.Set(CalendarField.Year, nextSchedule.Year);
            // Java's Calendar numbers months from 0 while DateTime numbers them from 1, so March
            // (3) is set as 2. Calendar.Instance uses the device's default time zone, so the
            // DateTime fields are read as local time.
            calendar.Set(CalendarField.Month, nextSchedule.Month - 1);
            calendar.Set(CalendarField.DayOfMonth, nextSchedule.Day);
            calendar.Set(CalendarField.HourOfDay, nextSchedule.Hour);
            calendar.Set(CalendarField.Minute, nextSchedule.Minute);
            calendar.Set(CalendarField.Second, nextSchedule.Second);

            return calendar.TimeInMillis;
        }

        private long GetCronJobsInterval()
        {
            // Converts whole days to milliseconds: 1 day gives 24 × 60 × 60 × 1000 = 86,400,000
            // ms.
            return CronJobs.GetCronJobsIntervalDays() * 24 * 60 * 60 * 1000;
        }

        public void ScheduleCronJobs()
        {
            Intent alarmIntent = new Intent(Forms.Context, typeof(CronJobsReceiver));
            // UpdateCurrent keeps a single pending intent for this receiver and request code 0.
            // Setting an alarm again with a matching pending intent replaces the earlier alarm
            // rather than adding a second one.
            PendingIntent pendingIntent = PendingIntent.GetBroadcast(Forms.Context, 0, alarmIntent, PendingIntentFlags.UpdateCurrent);

            AlarmManager manager = (AlarmManager)Forms.Context.GetSystemService(Context.AlarmService);
            // RtcWakeup counts in wall-clock time and wakes the device when the alarm is due.
            manager.SetRepeating(AlarmType.RtcWakeup, GetCronJobsNextSchedule(), GetCronJobsInterval(), pendingIntent);

            PendingIntent.GetBroadcast(Forms.Context, 0, alarmIntent, 0);
        }

        public void CancelCronJobs()
        {
            // The intent matches the one used when scheduling (same receiver, request code 0),
            // which is what lets AlarmManager find and remove the alarm.
            Intent alarmIntent = new Intent(Forms.Context, typeof(CronJobsReceiver));
            PendingIntent pendingIntent = PendingIntent.GetBroadcast(Forms.Context, 0, alarmIntent, PendingIntentFlags.CancelCurrent);

            AlarmManager manager = (AlarmManager)Forms.Context.GetSystemService(Context.AlarmService);
            manager.Cancel(pendingIntent);
        }
    }
}
