/*
 * End-to-end tests that start both services through Program.CreateServers, call them over
 * BasicHttpBinding channels and read outcomes from files and from the captured console log. Each
 * test gets its own temporary folder with an out subfolder that every transfer here targets, and
 * Dispose closes the servers and deletes the folder. Since jobs run in the background, JobEnd
 * polls the log for a job's last line before files are checked.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using Advise.Jobs;
using Advise.Jobs.Jobs;
using Advise.Jobs.Transfer;
using Fta.Errors;
using Fta.ServiceProtocol;
using Fta.Services.Interfaces;
using Xunit;

namespace Fta.Tests
{
    public class ServiceTests : IDisposable
    {
        /// <summary>
        /// Static, so one writer collects console output across test instances; the constructor
        /// clears it, so each test sees only its own lines.
        /// </summary>
        private static readonly StringWriter Log = new StringWriter();
        private readonly Server<FtaConfigService> _configServer;
        private readonly Server<FtaJobService> _jobServer;
        private readonly IFtaConfigService _config;
        private readonly IFtaJobService _jobs;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public ServiceTests()
        {
            Log.GetStringBuilder().Clear();
            // Loggers write here from job threads as well, hence the synchronized wrapper.
            Console.SetOut(TextWriter.Synchronized(Log));
            Program.CreateServers(out _configServer, out _jobServer);
            _configServer.Open();
            _jobServer.Open();
            _config = ChannelFactory<IFtaConfigService>.CreateChannel(new BasicHttpBinding(), _configServer.Host.Description.Endpoints[0].Address);
            _jobs = ChannelFactory<IFtaJobService>.CreateChannel(new BasicHttpBinding(), _jobServer.Host.Description.Endpoints[0].Address);
            Directory.CreateDirectory(Out(""));
        }

        public void Dispose()
        {
            _jobServer.Close();
            _configServer.Close();
            Directory.Delete(_folder, true);
        }

        private void Configure(string host)
        {
            _config.Configure(new ConfigureRequest { AdviseHostName = host, ReportingSoapUri = "http://localhost/report" });
        }

        /// <summary>
        /// Asserts that the call faults with StatusType and parses its internalCode as an
        /// XStatusCode name; a name outside the enum makes Enum.Parse throw.
        /// </summary>
        private static XStatusCode Code(Action call)
        {
            return (XStatusCode)Enum.Parse(typeof(XStatusCode), Assert.Throws<FaultException<StatusType>>(call).Detail.internalCode);
        }

        private string NewFile(string path, string text)
        {
            path = Path.Combine(_folder, path);
            File.WriteAllText(path, text);
            return path;
        }

        private string Out(string name)
        {
            return Path.Combine(_folder, "out", name);
        }

        /// <summary>
        /// Arguments come in type, path pairs: ("file", "File", p1, "MasterFile", p2) gives two
        /// manifest entries, and an odd last argument is dropped by the integer division. The
        /// password lets the copy test check that it never reaches the log.
        /// </summary>
        private static Location Location(string protocol, params string[] typeThenPath)
        {
            return new Location
            {
                Volume = new Volume { Access = new Access { Protocol = new Protocol { Value = protocol }, Password = "secret" } },
                Manifest = Enumerable.Range(0, typeThenPath.Length / 2)
                    .Select(i => new ManifestEntry { type = typeThenPath[2 * i], RelativeUri = typeThenPath[2 * i + 1] }).ToArray()
            };
        }

        /// <summary>
        /// Each location becomes a plain source, and the single destination is the out folder with
        /// its policies left unspecified.
        /// </summary>
        private TransferFileJob Transfer(params Location[] sources)
        {
            return new TransferFileJob
            {
                Sources = sources.Select(location => new TransferSource { Location = location }).ToArray(),
                Destinations = new[] { new TransferDestination { Location = Location("file", "Directory", Out("")) } }
            };
        }

        // Waits ten seconds at most for the logged end of the job.
        private static string JobEnd(long jobId)
        {
            Regex end = new Regex("Job " + jobId + " (done|failed|cancelled)");
            for (int i = 0; i < 100 && !end.IsMatch(Log.ToString()); i++)
                Thread.Sleep(100);
            // Gives the first logged end word, or an empty string when none appeared in time.
            return end.Match(Log.ToString()).Groups[1].Value;
        }

        [Fact]
        public void OneOrchestratorHoldsTheAgentUntilItReleasesIt()
        {
            Configure("A");
            Assert.Equal(XStatusCode.FtaOcuppied, Code(() => Configure("B")));
            _config.Release("A");
            Configure("B");
            // A no longer holds the agent, so its release is refused just like a second Configure.
            Assert.Equal(XStatusCode.FtaOcuppied, Code(() => _config.Release("A")));
            Guid.Parse(_config.GetCurrentSessionId());
            _config.Stop();
            Assert.False(_config.IsAlive());
        }

        [Fact]
        public void CopyJobBringsTheManifestToTheDestAndLogsNoPassword()
        {
            Configure("A");
            string master = NewFile("master.mxf", "master");
            _jobs.TransferFile(Transfer(Location("file", "File", NewFile("second.xml", "second"), "MasterFile", master)), 1, 1);
            Assert.Equal("done", JobEnd(1));
            Assert.Equal("master", File.ReadAllText(Out("master.mxf")));
            Assert.Equal("second", File.ReadAllText(Out("second.xml")));
            Assert.True(File.Exists(master));
            // The request is expected in the log with its password masked.
            Assert.Contains("<Password>***</Password>", Log.ToString());
            Assert.DoesNotContain("secret", Log.ToString());
        }

        [Fact]
        public void MoveDeletesTheSourceButNotANearLineOne()
        {
            Configure("A");
            string local = NewFile("local.mxf", "local");
            // The test configuration must set NearLinePaths to a single folder, since the whole
            // value is used as one path here; the folder is created if missing.
            string nearLine = Path.Combine(Directory.CreateDirectory(ConfigurationManager.AppSettings["NearLinePaths"]).FullName, "near.mxf");
            File.WriteAllText(nearLine, "near");
            TransferFileJob[] moves = { Transfer(Location("file", "File", local)), Transfer(Location("file", "File", nearLine)) };
            for (int job = 0; job < 2; job++)
            {
                moves[job].Operation = OperationType.Move;
                _jobs.TransferFile(moves[job], job, 1);
            }
            Assert.Equal("done", JobEnd(0));
            Assert.Equal("done", JobEnd(1));
            Assert.False(File.Exists(local));
            Assert.True(File.Exists(Out("local.mxf")));
            // Both jobs are Moves and both end done, yet only the local source is gone: the
            // near-line one is kept.
            Assert.True(File.Exists(nearLine));
            File.Delete(nearLine);
        }

        [Fact]
        public void CollisionPoliciesOnATakenName()
        {
            Configure("A");
            NewFile("out/a.txt", "v0");
            CollisionPolicy[] policies = { CollisionPolicy.Overwrite, CollisionPolicy.Increment, CollisionPolicy.Rename };
            for (int job = 1; job <= 3; job++)
            {
                TransferFileJob transfer = Transfer(Location("file", "File", NewFile("a.txt", "v" + job)));
                transfer.Destinations[0].collisionPolicy = policies[job - 1];
                transfer.Destinations[0].collisionPolicySpecified = true;
                _jobs.TransferFile(transfer, job, 1);
                Assert.Equal("done", JobEnd(job));
            }
            // Trace: out\a.txt starts as v0. Job 1 overwrites it with v1. Job 2 finds it taken and
            // increments to a_1.txt with v2. Job 3 renames the existing a.txt (v1) to the next
            // free name a_2.txt and writes v3 to a.txt.
            Assert.Equal("v3", File.ReadAllText(Out("a.txt")));
            Assert.Equal("v2", File.ReadAllText(Out("a_1.txt")));
            Assert.Equal("v1", File.ReadAllText(Out("a_2.txt")));
        }

        [Fact]
        public void AbortEndsTheJobAtAFailingFileWhereDiscardGoesOn()
        {
            Configure("A");
            FileErrorPolicy[] policies = { FileErrorPolicy.Discard, FileErrorPolicy.Abort };
            for (int job = 0; job < 2; job++)
            {
                // The aspera source comes first and fails in LocalPath; Discard logs it and still
                // copies the file source, while Abort ends the job before that copy.
                TransferFileJob transfer = Transfer(Location("aspera", "File", "remote.mxf"), Location("file", "File", NewFile(job + ".txt", "b")));
                transfer.Destinations[0].fileErrorPolicy = policies[job];
                transfer.Destinations[0].fileErrorPolicySpecified = true;
                _jobs.TransferFile(transfer, job, 1);
            }
            Assert.Equal("done", JobEnd(0));
            Assert.Equal("failed", JobEnd(1));
            Assert.True(File.Exists(Out("0.txt")));
            Assert.False(File.Exists(Out("1.txt")));
            Assert.Contains("aspera client is not on this machine", Log.ToString());
        }

        [Fact]
        public void RefusedJobsFault()
        {
            TransferFileJob job = Transfer(Location("file", "File", NewFile("c.txt", "c")));
            Assert.Equal(XStatusCode.NoSequencerConfigured, Code(() => _jobs.TransferFile(job, 1, 1)));
            Configure("A");
            _config.Release("A");
            // After release the agent refuses jobs as before Configure.
            Assert.Equal(XStatusCode.NoSequencerConfigured, Code(() => _jobs.TransferFile(job, 1, 1)));
            Configure("A");
            _jobs.TransferFile(job, 1, 1);
            // Job 1 was accepted just above, so reusing its id is refused.
            Assert.Equal(XStatusCode.SqlFtaFileSinkJobId, Code(() => _jobs.TransferFile(job, 1, 1)));
            job.Destinations[0].Location = Location("aspera", "Directory", "/in");
            // The only change is an aspera destination; the LicenseManager here always returns
            // false, and the test expects NoLicense. Id 2 is reused over the next refused calls,
            // so refused jobs are expected not to keep their id.
            Assert.Equal(XStatusCode.NoLicense, Code(() => _jobs.TransferFile(job, 2, 1)));
            job = Transfer(Location("file", "MasterFile", "a", "MasterFile", "b"));
            // Two MasterFile entries in one location are refused.
            Assert.Equal(XStatusCode.SoapJobSubmission, Code(() => _jobs.TransferFile(job, 2, 1)));
            job = Transfer(Location("ftp", "File", "a"));
            // An unknown protocol is refused the same way.
            Assert.Equal(XStatusCode.SoapJobSubmission, Code(() => _jobs.TransferFile(job, 2, 1)));
        }

        [Fact]
        public void CancelStopsAHeldJobAndFaultsOnAnUnknownOne()
        {
            Configure("A");
            _jobs.TransferFile(Transfer(Location("file", "File", NewFile("d.txt", "d"))), 1, 1);
            _jobs.Cancel(new CancelJob { jobId = 1 }, 2);
            // The job may finish before the cancel arrives, so either end is accepted.
            Assert.Contains(JobEnd(1), new[] { "cancelled", "done" });
            Assert.Contains("Job 2 cancels job 1", Log.ToString());
            // JobHandler.CancelJob throws ArgumentException for the unknown id 9; the test expects
            // it to reach the client as SoapJobSubmission.
            Assert.Equal(XStatusCode.SoapJobSubmission, Code(() => _jobs.Cancel(new CancelJob { jobId = 9 }, 3)));
        }
    }
}
