using System.IO;
using System.Collections;

namespace Melrovio.DallaTra.Log.core.locale
{
	/// <summary>
	/// Reads and writes the line-based .properties files.
	/// </summary>
	public class LocaleUtil
	{
        /// <summary>
        /// Throws if the file is missing; callers catch this.
        /// </summary>
        public static string[] readLocale(string p_FilePath)
		{
			StreamReader inputStream = new StreamReader(p_FilePath);
			string input = "";

			ArrayList output = new ArrayList();

			while (input != null)
			{
				input = inputStream.ReadLine();
				if (input != null)
					output.Add(input);
			}
			inputStream.Close();

			output.TrimToSize();
			string[] fullString= new string[output.Count];
			for (int i = 0; i < output.Count; i++)
			{
				fullString[i]= (string)output[i];
			}
            return fullString;
		}
		
		public static void writeLocale(string p_FilePath, string[] p_Data)
		{
		    File.WriteAllLines(p_FilePath, p_Data);
		}
	}
}
