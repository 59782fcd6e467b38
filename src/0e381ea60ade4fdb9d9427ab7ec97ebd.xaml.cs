/*
 * Builds the proxy library beside this assembly when needed, loads it, and forwards four
 * parameterless calls to an object created from it. The static constructor decides whether to
 * rebuild. It compiles a text template found beside the running program when the library is
 * missing or older than that template, filling in three placeholders first. It then loads the
 * library, looks up the type and its four methods by name, and stores them with one instance in
 * static fields. All instances of this class share that single proxy object, and each public
 * method only invokes the matching stored method on it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.CodeDom.Compiler;
using Microsoft.CSharp;

namespace Subassembly
{
	internal class Plataforma_Rail
	{
		private static object _subassemblyProxy = null;
		private static MethodInfo _DrawMethod = null;
		private static MethodInfo _GetLogicalNamesMethod = null;
		private static MethodInfo _GetInputParametersMethod = null;
		private static MethodInfo _GetOutputParametersMethod = null;

		static Plataforma_Rail()
		{
			string assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			string DLLFile = Path.Combine(assemblyPath, "0e381ea60ade4fdb9d9427ab7ec97ebd_Proxy.dll");

			string programPath = Path.GetDirectoryName(Application.ExecutablePath);
			string proxyTemplateFile = Path.Combine(programPath, "ProxyDllTemplate.tpl");

			bool needGenerateProxyCodes = false;

			if (!File.Exists(DLLFile))
				needGenerateProxyCodes = true;
			else
			{
				if (File.Exists(proxyTemplateFile))
				{
					DateTime dllTime = File.GetLastWriteTime(DLLFile);
					DateTime proxyTemplateTime = File.GetLastWriteTime(proxyTemplateFile);
					// A template written after the library, for example a day later, marks the
					// library as stale and triggers a rebuild.
					if (dllTime < proxyTemplateTime)
						needGenerateProxyCodes = true;
				}
				else
				{
					// No template: the existing library is loaded as it is.
				}
			}

			if (needGenerateProxyCodes)
			{
				// If neither the library nor the template exists, this read throws and the type
				// fails to initialize.
				string codes = File.ReadAllText(proxyTemplateFile);
				codes = codes.Replace("%SubassemblyClassName_Proxy%", "Plataforma_Rail");
				codes = codes.Replace("%XamlFileName_Proxy%", "0e381ea60ade4fdb9d9427ab7ec97ebd");
				codes = codes.Replace("%Version_Proxy%", "13.5.131.0");
				string[] referencedAssemblies = {"System.Windows.Forms.dll", "Microsoft.CSharp.dll", "System.dll"};
				// Deleting the old library first means a failed compile leaves no outdated copy to
				// load.
				if (File.Exists(DLLFile))
					File.Delete(DLLFile);
				CompileCodes(codes, referencedAssemblies, DLLFile);
			}
			InitializeMethods(DLLFile);
		}
		
		private static void InitializeMethods(string dllFile)
		{
			try
			{
				Assembly Asm = Assembly.LoadFrom(dllFile);
				// With throwOnError set to true, a missing type throws into the catch below, which
				// reports it with the library's path.
				Type type = Asm.GetType("Autodesk.SubassemblyComposer.CivilRuntime.Plataforma_Rail", true);
				_DrawMethod = type.GetMethod("Draw");
				_GetLogicalNamesMethod = type.GetMethod("GetLogicalNames");
				_GetInputParametersMethod = type.GetMethod("GetInputParameters");
				_GetOutputParametersMethod = type.GetMethod("GetOutputParameters");
				_subassemblyProxy = Activator.CreateInstance(type);
			}
			catch (Exception e)
			{
				throw new ApplicationException("Failed to load the proxy from " + dllFile, e);
			}
		}

		static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
		{
			// The third argument requests debug information, and the referenced assemblies are
			// given by file name.
			CompilerParameters cp = new CompilerParameters(assembliesReferenced, outputDLLPath, true);
			cp.GenerateExecutable = false;

			using (CSharpCodeProvider provider = new CSharpCodeProvider())
			{
				CompilerResults cr = provider.CompileAssemblyFromSource(cp, sourceCodes);
				if (cr.Errors.HasErrors)
				{
					// All compiler errors go into the message, one per line.
					throw new ApplicationException("Failed to compile assembly from source!" + Environment.NewLine + string.Join(Environment.NewLine, cr.Errors.Cast<CompilerError>()));
				}
			}
		}

		public void Draw()
		{
			// The argument list is null, so the target methods must take no parameters. Any return
			// value is dropped, and an exception thrown inside arrives wrapped in
			// TargetInvocationException.
			_DrawMethod.Invoke(_subassemblyProxy, null);
		}
		public void GetLogicalNames()
		{
			_GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
		}

		public void GetOutputParameters()
		{
			_GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
		}
		public void GetInputParameters()
		{
			_GetInputParametersMethod.Invoke(_subassemblyProxy, null);
		}
	}
}
