/*
 * Opens the project database in the Micro800 project folder through native HabPro calls and walks
 * its resources to keep a handle to the one named like the current Micro800 resource. GetVA then
 * reads variable addresses through that handle, so the constructor's search decides which resource
 * every lookup uses.
 */
using SELDALOR.Micro800.Globalization;
using System;

namespace SELDALOR.Vsx
{
	internal class VAResolver
	{
		public const string projectDataBase = "PrjLibrary.mdb";

		private IntPtr prjHandle;

		private IntPtr resHandle;

		public VAResolver()
		{
			// The path is the project folder, a backslash, then the database file name.
			string projectPath = SELDALOR.CCWShellUtilities.Micro800Utility.Micro800ProjectPath;
			projectPath += "\\";
			projectPath += projectDataBase;
			this.prjHandle = HabProImport.HabProInvoke.hplcOpen(projectPath);
			this.resHandle = HabProImport.HabProInvoke.hplcGetFirstRes(this.prjHandle);
			// A zero handle only prints a message; the constructor still goes on to query it.
			if (this.resHandle.ToInt32() == 0)
			{
				Console.WriteLine(ShellAndIFRes.VAResolverResourceHandleMessage);
			}
			HabProImport.HabProInvoke.str_AsPlcRD sResRD = default(HabProImport.HabProInvoke.str_AsPlcRD);
			bool found = HabProImport.HabProInvoke.asGetResDescription(this.resHandle, ref sResRD);
			if (!found)
			{
				Console.WriteLine(ShellAndIFRes.VAResolverGetResourceFromHabProMessage);
				return;
			}
			// Resource names compare case-insensitively. The loop stops on a match or when a lookup
			// finds no further resource.
			while (found && !string.Equals(sResRD.szResourceName, SELDALOR.CCWShellUtilities.Micro800Utility.GetMicro800Resource().ToString(), StringComparison.OrdinalIgnoreCase))
			{
				// Each step advances from the current handle, so resHandle holds the last resource
				// visited when the loop ends.
				this.resHandle = HabProImport.HabProInvoke.hplcGetNextRes(this.resHandle);
				found = HabProImport.HabProInvoke.asGetResDescription(this.resHandle, ref sResRD);
			}
		}

		public uint GetVA(string variableAccessName)
		{
			HabProImport.HabProInvoke.str_HabPlcVD aVarRD = default(HabProImport.HabProInvoke.str_HabPlcVD);
			// The lookup's result is not checked; the address comes from whatever ulAddr holds in
			// aVarRD afterwards.
			HabProImport.HabProInvoke.hplcGetVarDescription(this.resHandle, variableAccessName, ref aVarRD);
			Console.WriteLine(string.Format(ShellAndIFRes.VAResolverGetVaMessage, variableAccessName), true);
			return aVarRD.ulAddr;
		}
	}
}
