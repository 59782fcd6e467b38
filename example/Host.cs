// Stands in for the CAD host: it loads the subassembly class by name from its library, creates it
// and calls it, as the host does, and no more. It catches nothing.
using System;
using System.Reflection;

internal class Host
{
	private static void Main()
	{
		Type type = Assembly.Load("Subassembly").GetType("Subassembly.Plataforma_Rail", true);
		object subassembly = Activator.CreateInstance(type);
		foreach (string method in new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
			type.GetMethod(method).Invoke(subassembly, null);
	}
}
