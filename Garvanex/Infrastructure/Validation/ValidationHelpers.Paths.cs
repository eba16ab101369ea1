using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Garvanex.Infrastructure.Validation
{
    public static partial class ValidationHelpers
    {
        /// <summary>Characters no folder or file name may hold.</summary>
        private static readonly char[] InvalidNameChars = "<>:\"/\\|?*".ToCharArray().Concat(Enumerable.Range(0, 32).Select(x => (char)x)).ToArray();

        /// <summary>A network path, \\server\share with optional folders below.</summary>
        public static bool IsValidUncPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || !path.StartsWith(@"\\"))
                return false;
            var parts = path.Substring(2).TrimEnd('\\').Split('\\');
            return parts.Length >= 2 && AreValidNames(parts);
        }

        /// <summary>A rooted local path: a drive (C:\...) or, where the system has no drives, /...</summary>
        public static bool IsValidLocalPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return false;
            string rest;
            if (Regex.IsMatch(path, @"^[A-Za-z]:[\\/]"))
                rest = path.Substring(3);
            else if (Path.DirectorySeparatorChar == '/' && path.StartsWith("/"))
                rest = path.Substring(1);
            else
                return false;
            rest = rest.TrimEnd('\\', '/');
            return rest.Length == 0 || AreValidNames(rest.Split('\\', '/'));
        }

        /// <summary>A path below a folder: names separated by \ or /, none empty, none going up.</summary>
        public static bool IsValidRelativePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || Path.IsPathRooted(path) || Regex.IsMatch(path, @"^[A-Za-z]:"))
                return false;
            return AreValidNames(path.TrimEnd('\\', '/').Split('\\', '/'));
        }

        private static bool AreValidNames(string[] names)
        {
            return names.All(x => x.Trim().Length > 0 && x != "." && x != ".." && x.IndexOfAny(InvalidNameChars) < 0 && !x.EndsWith(" ") && !x.EndsWith("."));
        }
    }
}
