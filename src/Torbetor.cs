/*
 * Turns an XStatusCode into its brief, long and tip texts and carries it in an exception.
 * TorbetorStatus looks its texts up in a fixed table by code, and TorbetorStatusException builds a
 * status for both its message and its Status property.
 */
using System;
using System.Collections.Generic;
using Fta.Errors;

namespace Torbetor
{
    public class TorbetorStatus
    {
        /// <summary>
        /// Each entry holds brief, long and tip in that order, which Brief, Long and Tips read as
        /// 0, 1 and 2; every XStatusCode value has an entry, and a code without one would make
        /// those getters throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<XStatusCode, string[]> Texts = new Dictionary<XStatusCode, string[]>
        {
            { XStatusCode.FtaOcuppied, new[] { "Occupied", "Another orchestrator holds the agent.", "Release it there first." } },
            { XStatusCode.NoLicense, new[] { "No license", "This transfer needs a license.", "Install a license." } },
            { XStatusCode.NoSequencerConfigured, new[] { "Not configured", "No orchestrator holds the agent.", "Call Configure first." } },
            { XStatusCode.SoapJobSubmission, new[] { "Job refused", "The job request failed.", "Check the request." } },
            { XStatusCode.SoapNotImplemented, new[] { "Not implemented", "A value is not supported.", "Use a supported value." } },
            { XStatusCode.SqlFtaFileSinkJobId, new[] { "Invalid job", "The job could not be created.", "Use another job id." } }
        };

        public TorbetorStatus(XStatusCode code)
            : this(code, null)
        {
        }

        public TorbetorStatus(XStatusCode code, string extraInfo)
        {
            InternalCode = code;
            ExtraInfo = extraInfo;
        }

        public XStatusCode InternalCode { get; private set; }

        public string ExtraInfo { get; private set; }

        public string Brief
        {
            get { return Texts[InternalCode][0]; }
        }

        public string Long
        {
            get { return Texts[InternalCode][1]; }
        }

        public string Tips
        {
            get { return Texts[InternalCode][2]; }
        }

        /// <summary>
        /// For SqlFtaFileSinkJobId with extra info "Job 5 already exists" this gives
        /// "SqlFtaFileSinkJobId: The job could not be created. Job 5 already exists"; with null
        /// extra info the text ends in a space.
        /// </summary>
        public override string ToString()
        {
            return InternalCode + ": " + Long + " " + ExtraInfo;
        }
    }

    public class TorbetorStatusException : Exception
    {
        public TorbetorStatusException(XStatusCode code)
            : this(code, null)
        {
        }

        public TorbetorStatusException(XStatusCode code, string extraInfo)
            : base(new TorbetorStatus(code, extraInfo).ToString())
        {
            Status = new TorbetorStatus(code, extraInfo);
        }

        public TorbetorStatus Status { get; private set; }
    }
}
