/*
 * Runs transfer jobs on the thread pool and lets one job cancel another. AddJob stores a
 * cancellation source under the job id and starts Run, and CancelJob signals that stored source.
 * Run copies every locator of every source into each destination folder through Copy, which
 * applies the collision policy with help from FreeName. The destination's error policy decides
 * whether a failing file ends the job or is only logged. Outcomes reach callers only through the
 * log.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fta.Errors;
using Fta.Jobs;
using ProjectBase.Logging;
using ProjectBase.Tools.Logging.Wrapper;
using Torbetor;

namespace Fta.Core
{
    public interface IJobHandler
    {
        void AddJob(Job job);
        void CancelJob(long jobToCancel, long jobId);
    }

    public interface ILicenseManager
    {
        bool CanTransfer();
    }

    public class JobHandler : IJobHandler
    {
        /// <summary>
        /// Cancellation sources by job id. Entries are not removed when a job ends, so an id stays
        /// taken for the life of the handler and cancelling a finished job still succeeds.
        /// </summary>
        private readonly ConcurrentDictionary<long, CancellationTokenSource> _jobs = new ConcurrentDictionary<long, CancellationTokenSource>();
        private readonly ILogger _log = LoggerHelper.LoggerFactory.GetLogger(typeof(JobHandler));

        public void AddJob(Job job)
        {
            var cancel = new CancellationTokenSource();
            // Registering before starting means a duplicate id is refused with SqlFtaFileSinkJobId
            // and never runs.
            if (!_jobs.TryAdd(job.Id, cancel))
                throw new TorbetorStatusException(XStatusCode.SqlFtaFileSinkJobId, "Job " + job.Id + " already exists");
            Task.Run(() => Run(job, cancel.Token));
        }

        public void CancelJob(long jobToCancel, long jobId)
        {
            CancellationTokenSource cancel;
            if (!_jobs.TryGetValue(jobToCancel, out cancel))
                throw new ArgumentException("Unknown job " + jobToCancel);
            _log.LogInfo("Job " + jobId + " cancels job " + jobToCancel);
            cancel.Cancel();
        }

        private void Run(Job job, CancellationToken cancel)
        {
            try
            {
                foreach (ILocator locator in job.Sources.SelectMany(source => source.Locators))
                {
                    // Cancellation is checked only before each source file, so a copy already
                    // under way finishes first.
                    cancel.ThrowIfCancellationRequested();
                    bool reachedAll = true;
                    foreach (Dest dest in job.Dests)
                    {
                        try
                        {
                            // Only the first locator of a destination is used. LocalPath runs
                            // inside this try, so a source or destination that is not a
                            // WindowsLocator counts as a failing file under the error policy.
                            Copy(LocalPath(locator), LocalPath(dest.Locators[0]), dest.CollisionPolicy);
                        }
                        catch (Exception e)
                        {
                            if (dest.FileErrorPolicy == Dest.EFileErrorPolicy.Abort)
                                throw;
                            _log.LogError("Job " + job.Id + " discards a file: " + e.Message);
                            reachedAll = false;
                        }
                    }
                    // A Move keeps its source when any destination discarded it.
                    if (job.Operation == Operation.Move && reachedAll)
                        File.Delete(LocalPath(locator));
                }
                _log.LogInfo("Job " + job.Id + " done");
            }
            catch (OperationCanceledException)
            {
                _log.LogInfo("Job " + job.Id + " cancelled");
            }
            catch (Exception e)
            {
                _log.LogError("Job " + job.Id + " failed: " + e.Message);
            }
        }

        private static string LocalPath(ILocator locator)
        {
            WindowsLocator windows = locator as WindowsLocator;
            if (windows == null)
                throw new NotSupportedException("The aspera client is not on this machine");
            return windows.Path;
        }

        private static void Copy(string file, string folder, Dest.ECollisionPolicy collisionPolicy)
        {
            // For file C:\in\a.txt and folder C:\out the target is C:\out\a.txt. When it exists,
            // Increment copies to the first free a_N.txt, Rename first moves the existing file to
            // that name, and Overwrite lets File.Copy replace it.
            string target = Path.Combine(folder, Path.GetFileName(file));
            if (File.Exists(target) && collisionPolicy == Dest.ECollisionPolicy.Increment)
                target = FreeName(target);
            else if (File.Exists(target) && collisionPolicy == Dest.ECollisionPolicy.Rename)
                File.Move(target, FreeName(target));
            File.Copy(file, target, collisionPolicy == Dest.ECollisionPolicy.Overwrite);
        }

        /// <summary>
        /// Counts up from 1 until the name is free: for C:\out\a.txt with a_1.txt taken it returns
        /// C:\out\a_2.txt.
        /// </summary>
        private static string FreeName(string path)
        {
            string name = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path));
            int index = 1;
            while (File.Exists(name + "_" + index + Path.GetExtension(path)))
                index++;
            return name + "_" + index + Path.GetExtension(path);
        }
    }
}
