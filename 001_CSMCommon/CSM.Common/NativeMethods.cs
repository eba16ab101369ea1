using System.Runtime.InteropServices;

namespace CSM.Common
{
	internal static class NativeMethods
	{
		/// <summary>
		/// The Windows shell's natural string order (shlwapi.dll), as Explorer sorts file names.
		/// </summary>
		[DllImport("shlwapi.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		public static extern int StrCmpLogicalW(string psz1, string psz2);
	}
}
