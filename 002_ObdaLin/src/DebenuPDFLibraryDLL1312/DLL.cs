/*
 * Keeps instance IDs passed to RegisterForShutdown in a private list.
 */
using System.Collections.Generic;


namespace DebenuPDFLibraryDLL1312
{
	partial class DLL
	{
		#region Unchanged Functions
		
		public void RegisterForShutdown(int instanceID)
		{
			// Duplicate IDs are appended again.
			shutDownList.Add(instanceID);
		}

		private List<int> shutDownList;
		#endregion // Unchanged Functions
	}
}
