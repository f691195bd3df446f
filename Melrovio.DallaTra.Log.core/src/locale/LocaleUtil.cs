/*
 * Reads a text file into an array of its lines and writes an array of lines back to a file. FWI18n
 * uses the reader to load each locale properties file.
 */
using System.IO;
using System.Collections.Generic;

namespace Melrovio.DallaTra.Log.core.locale
{
	public class LocaleUtil
	{
        public static string[] readLocale(string p_FilePath)
		{
			StreamReader inputStream = new StreamReader(p_FilePath);
			string input = "";

			List<string> output = new List<string>();

			while (input != null)
			{
				input = inputStream.ReadLine();
				if (input != null)
					output.Add(input);
			}
			inputStream.Close();

            return output.ToArray();
		}
		
		public static void writeLocale(string p_FilePath, string[] p_Data)
		{
		    File.WriteAllLines(p_FilePath, p_Data);
		}
	}
}
