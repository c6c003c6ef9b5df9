/*
 * Describes a transfer job: its operation, its sources and destinations as arrays of locators, and
 * the per-destination collision and error policies that JobHandler applies. Only WindowsLocator
 * carries a path usable on this machine, and NearLinePathChecker matches such source paths against
 * folders from the application settings.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

namespace Fta.Jobs
{
    public enum Operation
    {
        Copy,
        Move
    }

    public enum LocatorType
    {
        Windows,
        Aspera
    }

    public class Job
    {
        public Job(long id)
        {
            Id = id;
        }

        public long Id { get; private set; }
        public Operation Operation { get; set; }
        public Source[] Sources { get; set; }
        public Dest[] Dests { get; set; }
    }

    public class Source
    {
        public ILocator[] Locators { get; set; }
        public bool WithCompagnion { get; set; }
        public bool WithDependencies { get; set; }
    }

    public class Dest
    {
        public enum ECollisionPolicy
        {
            Overwrite,
            Rename,
            Increment
        }

        public enum EFileErrorPolicy
        {
            Abort,
            Discard
        }

        public ILocator[] Locators { get; set; }
        public ECollisionPolicy CollisionPolicy { get; set; }
        public EFileErrorPolicy FileErrorPolicy { get; set; }
    }

    public interface ILocator
    {
        LocatorType Type { get; }
    }

    /// <summary>
    /// Reports only its type; JobHandler.LocalPath accepts nothing but WindowsLocator, so copying
    /// from or to this locator throws NotSupportedException.
    /// </summary>
    public class AsperaLocator : ILocator
    {
        public AsperaLocator(string host, string port, string path, string username, string password, bool? isFolder, Dictionary<string, string> parameters)
        {
        }

        public LocatorType Type
        {
            get { return LocatorType.Aspera; }
        }
    }

    public class WindowsLocator : ILocator
    {
        public WindowsLocator(string host, string path, bool? isFolder)
        {
            // A null or empty host, or exactly "localhost" (compared case-sensitively), keeps the
            // path as given; any other host gives a UNC path, so host srv with path share\a.mxf
            // becomes \\srv\share\a.mxf.
            Path = string.IsNullOrEmpty(host) || host == "localhost" ? path : @"\\" + host + @"\" + path;
        }

        public string Path { get; private set; }

        public LocatorType Type
        {
            get { return LocatorType.Windows; }
        }
    }

    /// <summary>
    /// Tells whether a job reads from a near-line folder (setting NearLinePaths, ';'-separated).
    /// </summary>
    public static class NearLinePathChecker
    {
        public static bool IsNearLineJobSource(Source[] sources)
        {
            // Each folder becomes a full path ending in exactly one separator, so a folder D:\near
            // matches D:\near\x.mxf but not D:\nearby\x.mxf; a missing or empty setting yields no
            // folders and the method returns false.
            string[] folders = (ConfigurationManager.AppSettings["NearLinePaths"] ?? "")
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(folder => Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar)
                .ToArray();
            // Only Windows locators count, compared by case-insensitive prefix of their full
            // paths; one match in any source is enough.
            return sources.Any(source => source.Locators.OfType<WindowsLocator>()
                .Any(locator => folders.Any(folder => Path.GetFullPath(locator.Path).StartsWith(folder, StringComparison.OrdinalIgnoreCase))));
        }
    }
}
