/*
 * Reacts to each broadcast it receives, such as the repeating alarm set by CronJobsService, by
 * calling CronJobs.ScheduleCronJobs.
 */
using Android.Content;
using VelneNia.DataAccessLayer;


namespace Shared.DependencyServices
{
    [BroadcastReceiver]
    public class CronJobsReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            CronJobs.ScheduleCronJobs();
        }
    }
}
