using System.IO;
using System.Linq;

namespace Garvanex.Infrastructure.Utililities
{
    public static class Misc
    {
        /// <summary>The size of every file below the folder; throws when the folder doesn't exist.</summary>
        public static long CalculateDirectorySize(string path)
        {
            return new DirectoryInfo(path).EnumerateFiles("*", SearchOption.AllDirectories).Sum(x => x.Length);
        }

        /// <summary>Copies the folder's files and folders into the target folder, replacing files there.</summary>
        public static void CopyFilesRecursively(string sourcePath, string targetPath)
        {
            Directory.CreateDirectory(targetPath);
            foreach (var directory in Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(Path.Combine(targetPath, directory.Substring(sourcePath.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)));
            foreach (var file in Directory.GetFiles(sourcePath, "*", SearchOption.AllDirectories))
                File.Copy(file, Path.Combine(targetPath, file.Substring(sourcePath.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)), true);
        }
    }
}
