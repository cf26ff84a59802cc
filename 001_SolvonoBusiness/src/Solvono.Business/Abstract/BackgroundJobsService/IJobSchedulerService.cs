/*
 * One void, parameterless member, with no token or result, covers recurring jobs.
 */
namespace Solvono.Business.Abstract.BackgroundJobsService
{
    public interface IJobSchedulerService
    {
        #region RecurringJobs
        void RecurringJobs();

        #endregion
    }
}
