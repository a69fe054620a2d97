using System;

namespace ELLEDEX.CharacterCreation.Host
{
	/// <summary>
	/// The start: reads one command a line from standard input and prints what it returns.
	/// </summary>
	internal static class Program
	{
		private static void Main()
		{
			using HostSession session = new HostSession();
			Console.WriteLine($"Character creator host. Saves go to {UnityEngine.Application.persistentDataPath} (setting {HostSession.c_strSaveFolderVariable}). Type 'show' or 'quit'.");
			while (true)
			{
				Console.Write("> ");
				string strLine = Console.ReadLine();
				if (strLine == null || strLine.Trim() == "quit")
				{
					return;
				}
				Console.Write(session.Execute(strLine));
			}
		}
	}
}
