/*
 * Compares strings for sorting, putting null before any string and leaving non-null pairs to
 * NativeMethods.StrCmpLogicalW.
 */
using System.Collections.Generic;

namespace CSM.Common
{
	public class LogicalStringComparer : Comparer<string>
	{
		public override int Compare(string x, string y)
		{
			if (x == null && y == null)
			{
				return 0;
			}

			if (x == null)
			{
				return -1;
			}

			if (y == null)
			{
				return 1;
			} 

			return NativeMethods.StrCmpLogicalW(x, y);
		}
	}
}
