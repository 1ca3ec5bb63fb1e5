/*
 * Runs periodic database maintenance, works out the date window for fetching data, and forces a
 * logout after long offline periods, keeping its state in session parameters. ScheduleCronJobs
 * acts only while a session is logged in and once the stored next-run time has passed. It then
 * runs the cleanups and vacuum in ProcessCronJobs and stores a new next-run time a configured
 * number of days ahead. ScheduleFetchNewData turns a last-sync timestamp, or the firm calendar
 * settings when there is none, into an ISO start/end pair. ProcessOfflineLogout compares the
 * stored offline start time with a configured number of hours and tracks a delayed logout check in
 * the static TimerTask.
 */
using VelneNia.DependencyInterfaces;
using VelneNia.IonicRelated;
using VelneNia.Utilities;
using System;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace VelneNia.DataAccessLayer
{
    public class CronJobs
    {
        /// <summary>
        /// Result of ScheduleFetchNewData. The constructor defaults mean nothing to fetch, which is
        /// also what callers get when computing the window throws.
        /// </summary>
        public class FetchNewData
        {
            public FetchNewData()
            {
                this.needToFetch = false;
                this.startDate = "";
                this.endDate = "";
            }
            public bool needToFetch { get; set; }

            public string startDate { get; set; }

            public string endDate { get; set; }
        }

        public static int GetCronJobsIntervalDays()
        {
            // Falls back to 1 day when reading the settings throws, for example a
            // NullReferenceException if the settings or cronSettings are null.
            int result = 1;
            try
            {
                result = FirmSettings.GetFirmSettings().cronSettings.CronJobsIntervalDays;
            }
            catch (Exception ex)
            {
                Logger.LogInfoMessage("GetCronJobsIntervalDays failed: " + ex.Message);
            }
            return result;
        }

        public static DateTime GetCronJobsNextSchedule()
        {
            DateTime result;
            DateTime now = DateTime.UtcNow;
            // Now plus one day is returned when the parameter is missing, is "0", does not parse,
            // or the read throws.
            result = now.AddDays(1);
            try
            {
                SessionParameter sp = SessionParameter.GetSessionParameter("CRON_JOBS_NEXT_SCHEDULE");
                if (sp == null || sp.ParameterValue == "0")
                    return result;
                long tAtick;
                if (Int64.TryParse(sp.ParameterValue, out tAtick))
                {
                    // The parameter holds DateTime ticks as a decimal string in UTC, as written by
                    // ScheduleCronJobs.
                    result = new DateTime(tAtick, DateTimeKind.Utc);
                }
            }
            catch (Exception ex)
            {
                Logger.LogInfoMessage("GetCronJobsNextSchedule failed: " + ex.Message);
            }
            return result;
        }

        public static void ScheduleCronJobs()
        {
            try
            {
                SessionParameter sp = SessionParameter.GetSessionParameter("SESSION_LOGGED_IN");
                // A missing parameter or "NO" means no session, so no jobs run and no schedule is
                // written.
                if (sp == null || sp.ParameterValue == "NO")
                    return;

                SessionParameter sp2 = SessionParameter.GetSessionParameter("CRON_JOBS_NEXT_SCHEDULE");
                // A missing or "0" value means no run time is set. Jobs cannot start until this
                // parameter holds a tick value.
                if (sp2 == null || sp2.ParameterValue == "0")
                    return;

                bool proceed = true;
                // The interval is read before any work. If this throws, the catch logs it and
                // neither the jobs nor the new schedule happen.
                int interval = FirmSettings.GetFirmSettings().cronSettings.CronJobsIntervalDays;

                long tAtick;
                if (Int64.TryParse(sp2.ParameterValue, out tAtick))
                {
                    DateTime dtLast = new DateTime(tAtick, DateTimeKind.Utc);
                    // A negative difference means the stored run time is still in the future. For
                    // example, a time one hour ahead gives about -3600 seconds and the method
                    // returns. A value that does not parse leaves proceed true, so the jobs run.
                    if ((DateTime.UtcNow - dtLast).TotalSeconds < 0)
                        proceed = false;
                }
                if (proceed == false)
                    return;

                // Exceptions inside the cleanup lambda are logged there, so a failed cleanup still
                // lets the next run time be stored.
                ProcessCronJobs();
                // With an interval of 7, the stored value is the tick count of the current UTC
                // time plus seven days.
                SessionParameter sp3 = new SessionParameter { ParameterName = "CRON_JOBS_NEXT_SCHEDULE", ParameterValue = String.Format("{0}", DateTime.UtcNow.AddDays(interval).Ticks) };
                SessionParameter.UpsertSessionParameter(sp3);
            }
            catch (Exception ex)
            {
                Logger.LogInfoMessage("ScheduleCronJobs failed: " + ex.Message);
            }
        }

        public static void ProcessCronJobs()
        {
            ThreadUtils.ExecuteOnBackgroundThreadWithWait(() =>
                {
                    try
                    {
                        TimeCard.CleanUp();
                        Calendar.CleanUp();
                        Note.CleanUp();
                        Call.CleanUp();
                        ToDos.CleanUp();
                        // Vacuum runs last, so it rebuilds the database file after the cleanups'
                        // changes.
                        Database.GetInstance().DatabaseConnection.Execute("vacuum");
                    }
                    catch (Exception ex)
                    {
                        Logger.LogInfoMessage("ProcessCronJobs failed: " + ex.Message);
                    }
                }, 0);
        }

        public static CronJobs.FetchNewData ScheduleFetchNewData(string lastSyncTimeStamp = "")
        {
            CronJobs.FetchNewData fetchData = new CronJobs.FetchNewData();
            try
            {
                // With a timestamp, a fetch is needed only when the last sync falls in a different
                // calendar month or year than now (UTC).
                if (lastSyncTimeStamp != null && lastSyncTimeStamp != "")
                {
                    // A timestamp that does not match this exact format throws FormatException.
                    // The catch below logs it and returns the default with needToFetch false.
                    DateTime lastSyncDate = DateTime.ParseExact(lastSyncTimeStamp, "yyyyMMddHHmmssfff", System.Globalization.CultureInfo.InvariantCulture);
                    DateTime currentDate = DateTime.UtcNow;
                    if (lastSyncDate.Year != currentDate.Year || lastSyncDate.Month != currentDate.Month)
                    {
                        // Both ends are shifted one year ahead, and the start also one month.
                        // Example: a last sync in March of year Y and now May of year Z give a
                        // start of 1 April Y+1 and an end of the last day of May Z+1 at 23:59:59.
                        // The "s" format drops the .999 milliseconds.
                        DateTime lastSyncDateToFetch = lastSyncDate.AddYears(1).AddMonths(1);
                        DateTime currentDateToFetch = currentDate.AddYears(1);
                        fetchData.needToFetch = true;
                        fetchData.startDate = new DateTime(lastSyncDateToFetch.Year, lastSyncDateToFetch.Month, 1, 0, 0, 0, 0, DateTimeKind.Utc).ToString("s");
                        fetchData.endDate = new DateTime(currentDateToFetch.Year, currentDateToFetch.Month, DateTime.DaysInMonth(currentDateToFetch.Year, currentDateToFetch.Month), 23, 59, 59, 999, DateTimeKind.Utc).ToString("s");
                    }
                }
                else
                {
                    FirmSettings firmSettings = FirmSettings.GetFirmSettings();
                    int KeepOldMonths = firmSettings.calendarSettings.CalendarKeepOldMonths;
                    int KeepNextMonths = firmSettings.calendarSettings.CalendarKeepNextMonths;
                    DateTime currentDate = DateTime.UtcNow;
                    // Without a timestamp, the window runs from the first of the month
                    // KeepOldMonths back to the end of the month KeepNextMonths ahead.
                    DateTime startDate = new DateTime(currentDate.Year, currentDate.Month, 1, 0, 0, 0, 0, DateTimeKind.Utc).AddMonths(-KeepOldMonths);
                    int endYear = currentDate.Year, endMonth = currentDate.Month + KeepNextMonths;
                    // Carries month overflow into the year. Example: month 11 plus 3 gives 14,
                    // which becomes month 2 of the next year, and DaysInMonth then picks 28 or 29.
                    // An endMonth below 1 makes the DateTime constructor throw, and that exception
                    // is caught below.
                    while (endMonth > 12)
                    {
                        endYear += 1;
                        endMonth -= 12;
                    }
                    DateTime endDate = new DateTime(endYear, endMonth, DateTime.DaysInMonth(endYear, endMonth), 23, 59, 59, 999, DateTimeKind.Utc);
                    fetchData.needToFetch = true;
                    fetchData.startDate = startDate.ToString("s");
                    fetchData.endDate = endDate.ToString("s");
                }
            }
            catch (Exception ex)
            {
                Logger.LogInfoMessage("ScheduleFetchNewData failed: " + ex.Message);
            }
            return fetchData;
        }

        public static void ProcessOfflineLogout()
        {
            try
            {
                // If this parameter is missing, the ParameterValue read further down throws
                // NullReferenceException, which the catch logs.
                SessionParameter sp = SessionParameter.GetSessionParameter("OFFILINE_START_TIMESTAMP");
                // While a delayed check is pending, nothing new starts. Once it has finished, the
                // offline start is reset to "0", the task is cleared and this call returns without
                // checking the time.
                if (TimerTask != null)
                {
                    /* Don't go ahead if the previous task hasn't complete */
                    if (TimerTask.Status == TaskStatus.Running || TimerTask.Status == TaskStatus.WaitingToRun)
                        return;
                    /* Reset the last timestamp if the previous task was cancelled/completed/faulted */
                    if (TimerTask.IsCanceled || TimerTask.IsCompleted || TimerTask.IsFaulted)
                    {
                        SessionParameter.UpsertSessionParameter(new SessionParameter { ParameterName = "OFFILINE_START_TIMESTAMP", ParameterValue = "0" });
                        TimerTask = null;
                        return;
                    }
                }
                int offlineDuration = FirmSettings.GetFirmSettings().cronSettings.OfflineLogoutIntervalHours;
                long tAtick;
                if (Int64.TryParse(sp.ParameterValue, out tAtick))
                {
                    DateTime dtLast = new DateTime(tAtick, DateTimeKind.Utc);
                    // Example: with OfflineLogoutIntervalHours set to 24 and an offline start 25
                    // hours ago, 25 >= 24, so the warning is broadcast and the delayed check is
                    // scheduled.
                    if ((DateTime.UtcNow - dtLast).TotalHours >= offlineDuration)
                    {
                        IonicBroadcast.OfflineLogoutWarning();
                        // After the delay, logout is forced only if the device still has no
                        // network and the synchronizer is running. Keeping the task lets later
                        // calls wait for it instead of stacking checks.
                        CronJobs.TimerTask = ThreadUtils.ExecuteOnBackgroundTaskWithDelay(() =>
                        {
                            if (!DependencyService.Get<INetworkUtility>().DeviceHasNetworkConnection() && DataSynchronizer.GetInstance().IsRunning)
                                IonicBroadcast.BackendForceLogout();
                        }, 120000 /* 2 mins */ );
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogInfoMessage("ProcessOfflineLogout failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Shared across calls to ProcessOfflineLogout. It is null when no delayed logout check is
        /// being tracked.
        /// </summary>
        public static Task TimerTask;
    }
}
