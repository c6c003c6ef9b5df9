/*
 * WCF contracts of the agent's two endpoints. Every operation uses the XmlSerializer and declares
 * StatusType faults, which the tests read back as an XStatusCode name.
 */
using System.ServiceModel;
using Advise.Jobs;
using Advise.Jobs.Jobs;
using Advise.Jobs.Transfer;

namespace Fta.Services.Interfaces
{
    [ServiceContract]
    public interface IFtaConfigService
    {
        [OperationContract, FaultContract(typeof(StatusType)), XmlSerializerFormat]
        void Configure(ConfigureRequest request);

        [OperationContract, FaultContract(typeof(StatusType)), XmlSerializerFormat]
        string GetCurrentSessionId();

        [OperationContract, FaultContract(typeof(StatusType)), XmlSerializerFormat]
        bool IsAlive();

        /// <summary>
        /// The tests expect a fault with FtaOcuppied when the named host does not hold the agent.
        /// </summary>
        [OperationContract, FaultContract(typeof(StatusType)), XmlSerializerFormat]
        void Release(string adviseHostName);

        [OperationContract, FaultContract(typeof(StatusType)), XmlSerializerFormat]
        void Stop();
    }

    [ServiceContract]
    public interface IFtaJobService
    {
        /// <summary>
        /// job.jobId is the job to cancel and jobId the job asking, which appears only in the log.
        /// </summary>
        [OperationContract, FaultContract(typeof(StatusType)), XmlSerializerFormat]
        void Cancel(CancelJob job, long jobId);

        [OperationContract, FaultContract(typeof(StatusType)), XmlSerializerFormat]
        void TransferFile(TransferFileJob jobRequest, long jobId, int maxRunningDestinations);
    }
}
