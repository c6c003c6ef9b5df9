/*
 * Codes that TorbetorStatus maps to its brief, long and tip texts.
 */
namespace Fta.Errors
{
    public enum XStatusCode
    {
        FtaOcuppied,
        NoLicense,
        NoSequencerConfigured,
        SoapJobSubmission,
        SoapNotImplemented,
        SqlFtaFileSinkJobId
    }
}
