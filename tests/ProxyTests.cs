/*
 * Each test copies the host, the subassembly library and the proxy template into a fresh temporary
 * folder, runs the host there under mono, and checks its exit code and combined output. The first
 * test expects every call's line in the output and a proxy library in the folder. The second
 * compares the proxy's and template's write times to test rebuilding. The third appends text to
 * the template and expects a compile error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

// The type initializer runs once per process, so each run of the host is a process of its own.
public class ProxyTests
{
	private const string Line = ": Plataforma_Rail 0e381ea60ade4fdb9d9427ab7ec97ebd.xaml 13.5.131.0";

	private static string NewFolder()
	{
		string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		foreach (string file in new[] { "Host.exe", "Subassembly.dll", "ProxyDllTemplate.tpl" })
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(folder, file));
		return folder;
	}

	private static string Run(string folder, bool succeeds)
	{
		ProcessStartInfo start = new ProcessStartInfo("mono", "Host.exe")
		{
			WorkingDirectory = folder,
			UseShellExecute = false,
			RedirectStandardOutput = true,
			RedirectStandardError = true
		};
		using (Process process = Process.Start(start))
		{
			// Reading stderr asynchronously while stdout is read to its end keeps either pipe from
			// filling and stalling the host.
			Task<string> error = process.StandardError.ReadToEndAsync();
			string output = process.StandardOutput.ReadToEnd() + error.Result;
			process.WaitForExit();
			// The host's output is the failure message, so an unexpected exit code shows what it
			// printed.
			Assert.True(succeeds == (process.ExitCode == 0), output);
			return output;
		}
	}

	[Fact]
	public void FirstUseCompilesTheProxyAndForwardsEachCall()
	{
		string folder = NewFolder();
		string output = Run(folder, true);
		foreach (string method in new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
			Assert.Contains(method + Line, output);
		Assert.True(File.Exists(Path.Combine(folder, "0e381ea60ade4fdb9d9427ab7ec97ebd_Proxy.dll")));
	}

	[Fact]
	public void LaterUseRebuildsTheProxyOnlyWhenTheTemplateIsNewer()
	{
		string folder = NewFolder();
		Run(folder, true);
		string template = Path.Combine(folder, "ProxyDllTemplate.tpl");
		// The changed text shows in the output only once a rebuilt proxy is running.
		File.WriteAllText(template, File.ReadAllText(template).Replace("\": %", "\": edited %"));
		// A round time for both: Mono sets write times to the microsecond only, so the library's own could not be copied exactly.
		File.SetLastWriteTime(Path.Combine(folder, "0e381ea60ade4fdb9d9427ab7ec97ebd_Proxy.dll"), DateTime.Today);
		File.SetLastWriteTime(template, DateTime.Today);
		// With equal write times the old proxy is kept, so the unedited line still appears.
		Assert.Contains("Draw" + Line, Run(folder, true));
		File.SetLastWriteTime(template, DateTime.Today.AddSeconds(1));
		// A template one second newer makes the host rebuild, so the edited text appears.
		Assert.Contains("Draw: edited Plataforma_Rail", Run(folder, true));
		File.Delete(template);
		// Even with the template deleted, the proxy already built keeps running.
		Assert.Contains("Draw: edited Plataforma_Rail", Run(folder, true));
	}

	[Fact]
	public void ATemplateThatFailsToCompileIsReportedToTheHost()
	{
		string folder = NewFolder();
		File.AppendAllText(Path.Combine(folder, "ProxyDllTemplate.tpl"), "not C#");
		// Run expects a non-zero exit code here, since the host catches nothing.
		Assert.Contains("Failed to compile assembly from source!", Run(folder, false));
	}
}
