// Stand-in for the orchestrator's job schema classes, which can't be had here.
using System.Xml.Serialization;

namespace Advise.Jobs
{
    public class ConfigureRequest
    {
        public string AdviseHostName;
        public string ReportingSoapUri;
        public int ReportingFrequency;
        [XmlIgnore]
        public bool ReportingFrequencySpecified;
    }

    public class StatusType
    {
        public string internalCode;
        public string Brief;
        public string Long;
        public string Tips;
        public string ExtraInfo;
        public bool mediaRelated;
        public bool mediaUsable;
        public bool retryable;
    }

    public class Location
    {
        public ManifestEntry[] Manifest;
        public Volume Volume;
        public DictionaryItem[] Parameters;
    }

    public class Volume
    {
        public Access Access;
    }

    public class Access
    {
        public Protocol Protocol;
        public string Host;
        public string Port;
        public string Username;
        public string Password;
        public DictionaryItem[] Parameters;
    }

    public class Protocol
    {
        [XmlText]
        public string Value;
    }

    public class ManifestEntry
    {
        public string type;
        public string RelativeUri;
    }

    public class DictionaryItem
    {
        public string Key;
        public string Value;
    }
}

namespace Advise.Jobs.Jobs
{
    public class CancelJob
    {
        public long jobId;
    }
}

namespace Advise.Jobs.Transfer
{
    public enum OperationType
    {
        Copy,
        Move
    }

    public enum CollisionPolicy
    {
        Overwrite,
        Rename,
        Increment
    }

    public enum FileErrorPolicy
    {
        Abort,
        Discard
    }

    public class TransferFileJob
    {
        public OperationType Operation;
        [XmlArrayItem(typeof(TransferSource)), XmlArrayItem(typeof(MediaSource))]
        public TransferSource[] Sources;
        public TransferDestination[] Destinations;
    }

    public class TransferSource
    {
        public Location Location;
    }

    public class MediaSource : TransferSource
    {
        public bool includeMetadataFile;
        public bool includeDependencies;
    }

    public class TransferDestination
    {
        public Location Location;
        public CollisionPolicy collisionPolicy;
        [XmlIgnore]
        public bool collisionPolicySpecified;
        public FileErrorPolicy fileErrorPolicy;
        [XmlIgnore]
        public bool fileErrorPolicySpecified;
    }
}
