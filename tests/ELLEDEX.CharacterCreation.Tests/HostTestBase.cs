using System;
using System.IO;
using System.Threading;
using ELLEDEX.CharacterCreation.Host;
using ELLEDEX.SaveLoad;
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
			SaveLoadManager.strLastPlayedCharacter = null;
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

		protected string CharacterFile(string _strName) => Path.Combine(m_strSaveFolder, "Characters", _strName + ".es3");
	}
}
