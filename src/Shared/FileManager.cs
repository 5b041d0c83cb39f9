/*
 * Reads and writes whole text files by name in the user's personal folder; SaveJson replaces any
 * existing content, and LoadJson returns null when the file is absent.
 */
using System;
using System.IO;

namespace Tallelio.Shared
{
	public class FileManager
	{
		public static void SaveJson(string filename, string json)
		{
			string documentsPath =
				Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			string filePath = Path.Combine(documentsPath, filename);
			// The stream is disposed at once, so no handle is still open when WriteAllText
			// replaces the content.
			if (!File.Exists(filePath))
				File.Create(filePath).Dispose();
			else
				new FileStream(filePath, FileMode.Open).Dispose();

			File.WriteAllText(filePath, json);
		}

		public static string LoadJson(string filename)
		{
			string documentsPath =
				Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			string filePath = Path.Combine(documentsPath, filename);
			if (File.Exists(filePath))
				return File.ReadAllText(filePath);
			return null;
		}
	}
}
