using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using ELLEDEX.CharacterCreation.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ELLEDEX.CharacterCreation.Tests
{
	/// <summary>
	/// Each test runs the host program as the start joins it, saving into a folder of its own.
	/// </summary>
	public abstract class HostTestBase : IDisposable
	{
		protected readonly string m_strSaveFolder = Path.Combine(Path.GetTempPath(), "elledex-tests", Guid.NewGuid().ToString("N"));
		internal HostSession m_session;

		protected HostTestBase()
		{
			UnityEngine.Random.InitState(7);
			m_session = new HostSession(m_strSaveFolder);
		}

		public void Dispose()
		{
			m_session.Dispose();
			if (Directory.Exists(m_strSaveFolder))
			{
				Directory.Delete(m_strSaveFolder, true);
			}
		}

		protected string Run(string _strCommand) => m_session.Execute(_strCommand);

		/// <summary>Creates and saves characters one after another, then restarts the game.</summary>
		protected void CreateCharacters(params string[] _arNames)
		{
			Run("library MainMenu");
			foreach (string strName in _arNames)
			{
				Run("new");
				Run($"name {strName}");
				Assert.Contains("saved", Run("save"));
				Thread.Sleep(5);
			}
			Restart();
		}

		protected void Restart()
		{
			m_session.Dispose();
			m_session = new HostSession(m_strSaveFolder);
		}

		/// <summary>
		/// Runs the start as users run it, a process of its own on the same save folder, types the
		/// commands and returns what it printed.
		/// </summary>
		protected string RunProgram(params string[] _arCommands)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet", Path.Combine(AppContext.BaseDirectory, "CharacterCreatorHost.dll"))
			{
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
			};
			startInfo.Environment[HostSession.c_strSaveFolderVariable] = m_strSaveFolder;
			using Process process = Process.Start(startInfo);
			process.StandardInput.Write(string.Join("\n", _arCommands) + "\nquit\n");
			process.StandardInput.Close();
			string strOutput = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			return strOutput;
		}

		protected string CharacterFile(string _strName) => Path.Combine(m_strSaveFolder, "Characters", _strName + ".es3");
	}
}
