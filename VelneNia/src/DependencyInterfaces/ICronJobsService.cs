/*
 * Declares starting and cancelling scheduled background jobs.
 */
namespace VelneNia.DependencyInterfaces
{
    public interface ICronJobsService
    {
        void ScheduleCronJobs();

        void CancelCronJobs();
    }
}
