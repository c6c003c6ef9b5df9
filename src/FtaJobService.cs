/*
 * Receives transfer and cancel requests through a single-instance WCF service that runs calls
 * concurrently, turns each transfer request into an internal Job and hands it to the job handler.
 * Every request first checks the shared disabled flag, which starts set and is cleared only by
 * EnableJobs. TransferFile builds sources and destinations through JobParsingHelper, applies the
 * license and near-line rules, then queues the job. Any exception is converted to a TorbetorStatus
 * and rethrown as a FaultException<StatusType>, so callers only ever receive SOAP faults.
 */
using System;
using System.Linq;
using System.ServiceModel;
using Advise.Jobs;
using Advise.Jobs.Jobs;
using Advise.Jobs.Transfer;
using Torbetor;
using Fta.Errors;
using Fta.Services.Interfaces;
using Fta.Core;
using ProjectBase.Logging;
using ProjectBase.Tools.Logging.Wrapper;
using System.Collections.Generic;
using Fta.Jobs;

namespace Fta.ServiceProtocol
{
    /// <summary>
    /// Implementation of the Fta SIDE jobs service.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Multiple,
        IncludeExceptionDetailInFaults = true)]
    public class FtaJobService : IFtaJobService
    {
        /// <summary>
        /// Shared by all concurrent calls because the service has one instance; it is read by
        /// CheckServerState at the start of every request.
        /// </summary>
        private bool _disabled;
        private readonly IJobHandler _jobHandler;
        private readonly ILicenseManager _license;

        #region all jobs
        /// <summary>
        /// Jobs start disabled, so every request fails with NoSequencerConfigured until EnableJobs
        /// is called.
        /// </summary>
        public FtaJobService(IJobHandler jobHandler, ILicenseManager license)
        {
            // In reality jobs can be disabled if FTA or sequencer aren't properly configured
            _disabled = true;
            _jobHandler = jobHandler;
            _license = license;
        }
        public void EnableJobs()
        {
            _disabled = false;
        }

        public void DisableJobs()
        {
            _disabled = true;
        }
        #endregion


        #region job-specific
        /// <summary>
        /// Passes both the id from the request body and the separate jobId argument to the handler.
        /// A null body raises an exception that is caught and reported as SoapJobSubmission.
        /// </summary>
        public void Cancel(CancelJob job, long jobId)
        {
            try
            {
                CheckServerState();
                _jobHandler.CancelJob(job.jobId, jobId);
            }
            catch (TorbetorStatusException e)
            {
                TorbetorStatusToFault(e.Status);
            }
            catch (Exception e)
            {
                TorbetorStatusToFault(new TorbetorStatus(XStatusCode.SoapJobSubmission, e.Message));
            }
        }

        public void TransferFile(TransferFileJob jobRequest, long jobId, int maxRunningDestinations)
        {
            try
            {
                CheckServerState();
                if (jobRequest == null)
                    throw new ArgumentException("Missing body");
                // Anything other than Move, including Copy, becomes a Copy operation. The source
                // and destination readers run here inside the try, so their ArgumentException or
                // NotImplementedException is mapped to a fault below.
                Job pumpJob = new Job(jobId)
                {
                    Operation = jobRequest.Operation == OperationType.Move ? Operation.Move : Operation.Copy,
                    Sources = ReadTransferSources(jobRequest),
                    Dests = ReadTransferDests(jobRequest),
                };

                // Only jobs with at least one Aspera destination locator need the license; because
                // of the short-circuit, file-only jobs never call CanTransfer.
                if (pumpJob.Dests.Any(dest => dest.Locators.Any(loc => loc.Type == LocatorType.Aspera)) && !_license.CanTransfer())
                {
                    throw new TorbetorStatusException(XStatusCode.NoLicense, "A license is required for aspera !");
                }

                // A requested Move is turned into a Copy when NearLinePathChecker reports the
                // sources as near-line, and the caller is not told of the change.
                if (pumpJob.Operation == Operation.Move && NearLinePathChecker.IsNearLineJobSource(pumpJob.Sources))
                    pumpJob.Operation = Operation.Copy;

                _jobHandler.AddJob(pumpJob);
            }
            catch (TorbetorStatusException e)
            {
                TorbetorStatusToFault(e.Status);
            }
            catch (NotImplementedException e)
            {
                // Unsupported policy values from the ToInternal mappings arrive here and are
                // reported as SoapNotImplemented; this catch has to stay before the general
                // Exception catch, or it would never be reached.
                TorbetorStatusToFault(new TorbetorStatus(XStatusCode.SoapNotImplemented, e.Message));
            }
            catch (Exception e)
            {
                TorbetorStatusToFault(new TorbetorStatus(XStatusCode.SoapJobSubmission, e.Message));
            }
        }

        /// <summary>
        /// Unspecified policies default to Increment for collisions and Discard for file errors,
        /// and each destination's locators come back with its master entry first.
        /// </summary>
        private static Dest[] ReadTransferDests(TransferFileJob jobRequest)
        {
            return jobRequest.Destinations.Select(dest => new Dest
                {
                    CollisionPolicy = dest.collisionPolicySpecified ? ToInternal(dest.collisionPolicy) : Dest.ECollisionPolicy.Increment,
                    FileErrorPolicy = dest.fileErrorPolicySpecified ? ToInternal(dest.fileErrorPolicy) : Dest.EFileErrorPolicy.Discard,
                    Locators = JobParsingHelper.ReadLocatorsOrdered(dest.Location).ToArray(),
                }).ToArray();
        }

        /// <summary>
        /// Any file error policy without a case throws NotImplementedException, which TransferFile
        /// reports as SoapNotImplemented.
        /// </summary>
        private static Dest.EFileErrorPolicy ToInternal(FileErrorPolicy fileErrorPolicy)
        {
            switch (fileErrorPolicy)
            {
                case FileErrorPolicy.Abort:
                    return Dest.EFileErrorPolicy.Abort;
                case FileErrorPolicy.Discard:
                    return Dest.EFileErrorPolicy.Discard;
                default:
                    throw new NotImplementedException("FileErrorPolicy not supported : " + fileErrorPolicy);
            }
        }

        /// <summary>
        /// Same mapping rule as the file error policy: every enum value without a case throws
        /// NotImplementedException.
        /// </summary>
        private static Dest.ECollisionPolicy ToInternal(CollisionPolicy collisionPolicy)
        {
            switch (collisionPolicy)
            {
                case CollisionPolicy.Overwrite:
                    return Dest.ECollisionPolicy.Overwrite;
                case CollisionPolicy.Rename:
                    return Dest.ECollisionPolicy.Rename;
                case CollisionPolicy.Increment:
                    return Dest.ECollisionPolicy.Increment;
                default:
                    throw new NotImplementedException("CollisionPolicy not supported : " + collisionPolicy);
            }
        }


        /// <summary>
        /// Companion and dependency flags stay false unless the source is a MediaSource, in which
        /// case its includeMetadataFile and includeDependencies values are copied over.
        /// </summary>
        private Source[] ReadTransferSources(TransferFileJob jobRequest)
        {
            var sources = new List<Source>();
            foreach (var source in jobRequest.Sources)
            {
                Source internalSource = new Source
                {
                    Locators = JobParsingHelper.ReadLocatorsOrdered(source.Location),
                    WithCompagnion = false,
                    WithDependencies = false
                };

                // Check if it's a media source
                MediaSource mediaSource = source as MediaSource;
                if (mediaSource != null)
                {
                    internalSource.WithCompagnion = mediaSource.includeMetadataFile;
                    internalSource.WithDependencies = mediaSource.includeDependencies;
                }

                sources.Add(internalSource);
            }
            return sources.ToArray();
        }
        #endregion

        /// <summary>
        /// Called first in each request, so while jobs are disabled nothing is parsed, checked
        /// against the license or queued.
        /// </summary>
        private void CheckServerState()
        {
            if (_disabled)
            {
                throw new TorbetorStatusException(XStatusCode.NoSequencerConfigured);
            }
        }

        /// <summary>
        /// Never returns: it always throws, which is why the callers' catch blocks need no return
        /// or rethrow of their own. Tips and ExtraInfo are joined with a space, the numeric
        /// internal code is sent as a string, and the media and retry flags are always false.
        /// </summary>
        private void TorbetorStatusToFault(TorbetorStatus e)
        {
            StatusType status = new StatusType()
            {
                internalCode = ((int)e.InternalCode).ToString(),
                Brief = e.Brief,
                Long = e.Long,
                ExtraInfo = e.Tips + " " + e.ExtraInfo,
                mediaRelated = false,
                mediaUsable = false,
                retryable = false
            };
            throw new FaultException<StatusType>(status);
        }
    }
}
