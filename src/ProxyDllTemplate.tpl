// Template of the proxy library: Plataforma_Rail fills in its placeholders, compiles it and forwards the CAD host's calls to it.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
	public class %SubassemblyClassName_Proxy%
	{
		// The host's own runtime runs the XAML; each call only says that it reached this proxy.
		public void Draw()
		{
			Report("Draw");
		}
		public void GetLogicalNames()
		{
			Report("GetLogicalNames");
		}
		public void GetInputParameters()
		{
			Report("GetInputParameters");
		}
		public void GetOutputParameters()
		{
			Report("GetOutputParameters");
		}

		private static void Report(string method)
		{
			Console.WriteLine(method + ": %SubassemblyClassName_Proxy% %XamlFileName_Proxy%.xaml %Version_Proxy%");
		}
	}
}
