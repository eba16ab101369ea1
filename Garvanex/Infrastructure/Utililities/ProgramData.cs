using System;
using System.IO;

namespace Garvanex.Infrastructure.Utililities
{
    public static class ProgramData
    {
        /// <summary>The product's folder of machine-wide data (CommonApplicationData/Garvanex), created when missing.</summary>
        public static string GetDirectory()
        {
            return Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), UiGlobals.ProductName)).FullName;
        }
    }
}
