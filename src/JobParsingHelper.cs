/*
 * Converts a request Location into an ordered array of locators for the job model.
 * ReadLocatorsOrdered validates the manifest and calls ReadLocator for each entry, which picks an
 * Aspera or Windows locator from the volume's protocol and merges access and location parameters.
 * Manifest type strings are matched against the EManifestType names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Advise.Jobs;
using Advise.Jobs.Transfer;
using ProjectBase.Tools.Logging.Wrapper;
using Fta.Jobs;

namespace Fta.ServiceProtocol
{
    internal static class JobParsingHelper
    {

        public enum EManifestType
        {
            Directory = 0,
            File = 1,
            MasterFile = 2
        };

        /// <summary>
        /// At most one entry may be a master file, matched ignoring case. OrderByDescending on a
        /// bool puts true first and is stable, so entries [File a, MasterFile m, Directory d] come
        /// out as [m, a, d].
        /// </summary>
        public static ILocator[] ReadLocatorsOrdered(Location location)
        {
            // Check number of master files
            if (location.Manifest.Count(manifest => string.Compare(manifest.type, Enum.GetName(typeof(EManifestType),EManifestType.MasterFile), StringComparison.InvariantCultureIgnoreCase) == 0) > 1)
                throw new ArgumentException("Using multiple masters isn't valid");

            return location.Manifest
                .OrderByDescending(entry => string.Compare(entry.type, Enum.GetName(typeof(EManifestType), EManifestType.MasterFile), StringComparison.InvariantCultureIgnoreCase) == 0)
                .Select(entry => ReadLocator(location.Volume.Access, entry, location.Parameters))
                .ToArray();
        }

        /// <summary>
        /// The protocol comes back trimmed and lowercased, so " Aspera " matches the aspera case.
        /// The file protocol accepts no parameters at all, and the first key found is named in the
        /// error.
        /// </summary>
        public static ILocator ReadLocator(Access access, ManifestEntry entry, DictionaryItem[] locatorParameters)
        {
            string protocol = GetProtocol(access);
            Dictionary<string, string> parameters = GetGenericParameters(access.Parameters, locatorParameters);

            switch (protocol)
            {
                case "aspera":
                    return new AsperaLocator(access.Host, access.Port, entry.RelativeUri, access.Username, access.Password, IsFolder(entry.type), parameters);
                case "file":
                    if (parameters.Count > 0)
                        throw new ArgumentException("Unsuported parameter " + parameters.Keys.First());
                    return new WindowsLocator(access.Host, entry.RelativeUri, IsFolder(entry.type));
            }
            throw new ArgumentException("Unsuported or unspecified protocol " + protocol);
        }

        /// <summary>
        /// Maps a URI scheme to the protocol names used by ReadLocator, ignoring case: fasp gives
        /// aspera and file gives file; null or any other scheme throws ArgumentException.
        /// </summary>
        public static string GetProtocolByScheme(string p)
        {
            if (p == null)
                throw new ArgumentException("Unspecified protocol");
            switch (p.ToLower())
            {
                case "fasp":
                    return "aspera";
                case "file":
                    return "file";
            }
            throw new ArgumentException("Unspecified or invalid protocol " + p);
        }



        /// <summary>
        /// Directory and File are compared case-sensitively but MasterFile ignores case, so
        /// "MASTERFILE" gives false while "directory" gives null; null marks an unrecognised type
        /// and is passed on to the locators as is.
        /// </summary>
        public static bool? IsFolder(string manifestEntryType)
        {
            if (manifestEntryType == Enum.GetName(typeof(EManifestType), EManifestType.Directory))
                return (true);
            else if (manifestEntryType == Enum.GetName(typeof(EManifestType), EManifestType.File)
                        || string.Compare(manifestEntryType, Enum.GetName(typeof(EManifestType), EManifestType.MasterFile), StringComparison.InvariantCultureIgnoreCase) == 0)
                return (false);
            else
                return (null);
        }


        /// <summary>
        /// Rejects a missing, empty or exactly "Unknown" value; the check runs before trimming, so
        /// a whitespace-only value passes here and later fails in ReadLocator as unsupported.
        /// </summary>
        private static string GetProtocol(Access access)
        {
            if (access.Protocol == null
                || string.IsNullOrEmpty(access.Protocol.Value)
                || String.Equals(access.Protocol.Value, "Unknown"))
                throw new ArgumentException("Missing protocol");
            return (access.Protocol.Value.Trim().ToLower());
        }

        /// <summary>
        /// Keys are lowercased and access parameters are added first. A key repeated within the
        /// access list, or present in both lists, throws ArgumentException from ToDictionary or Add
        /// rather than one value overriding the other; a null list counts as empty.
        /// </summary>
        private static Dictionary<string, string> GetGenericParameters(DictionaryItem[] accessParameters, DictionaryItem[] locatorParameters)
        {
            Dictionary<string, string> result = accessParameters != null ?
                accessParameters.ToDictionary(param => param.Key.ToLower(), param => param.Value) :
                new Dictionary<string, string>();

            if (locatorParameters != null)
            {
                foreach (DictionaryItem param in locatorParameters)
                {
                    result.Add(param.Key.ToLower(), param.Value);
                }
            }
            return (result);
        }
    }
}
