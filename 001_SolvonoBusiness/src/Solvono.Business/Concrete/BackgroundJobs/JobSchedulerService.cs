/*
 * Registers a Hangfire recurring job that runs IKitchenService.SearchRiderAgainJobAsync every
 * minute, with Hangfire resolving the service each time the job fires.
 */
using Hangfire;
using Solvono.Business.Abstract;
using System;
using System.Threading;
using Serilog;
using Solvono.Business.Abstract.BackgroundJobsService;

namespace Solvono.Business.Concrete.BackgroundJobs
{
    public class JobSchedulerService : IJobSchedulerService
    {
        private readonly IBackgroundJobClient _backgroundJobClient;

        public JobSchedulerService(IBackgroundJobClient backgroundJobClient)
        {
            _backgroundJobClient = backgroundJobClient;
        }

        public void RecurringJobs()
        {
            // Schedule a recurring job to run every minute to search for the rider again
            try
            {
                // The fixed id "SearchRiderAgainJob" makes repeated calls replace the one job
                // rather than add copies.
                RecurringJob.AddOrUpdate<IKitchenService>(
                "SearchRiderAgainJob",
                service => service.SearchRiderAgainJobAsync(CancellationToken.None),
                "*/1 * * * *"
                );
            }
            catch (Exception ex)
            {
                // Failures go to the console only and are not rethrown.
                Console.WriteLine($"Error scheduling recurring job: {ex.Message}");
            }

        }
    }
}
