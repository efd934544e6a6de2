using System;
using System.Collections;
using System.IO;

namespace MathSpeakWrite
{
	public class NameChecker
	{
		public Hashtable filesTable;
		public string dirpath;
		public NameChecker(string path)
		{
			reloadTable(path);
		}
		public void reloadTable()
		{
			filesTable = new Hashtable();

			string[] files = System.IO.Directory.GetFiles(dirpath);

			for(int i = 0;i<files.Length;i++)
			{
				string parsedName = nameParser(files[i]);
				// Two files may parse to the same name, as "eq.tex" and "eq.pdf" do; it is kept once.
				filesTable[parsedName]=parsedName;
			}
		}

		public void reloadTable(string path)
		{
			this.dirpath = path;
			reloadTable();
		}

		public bool containsName(string name)
		{
			if(name == null)
				return false;

			return filesTable.ContainsKey(name);
		}
		public bool deleteFile(string name)
		{
			if(!containsName(name))
				return false;
			try
			{
				// dirpath is joined without a separator, so it must already end with one; names
				// starting lowercase are stored with a leading underscore and all files end in
				// ".0".
				File.Delete(dirpath + nameUnParser(name));
			}
			catch
			{
				return false;
			}
			filesTable.Remove(name);
			return true;
		}
		private string nameUnParser(string parsed)
		{
			if(Char.IsLower(parsed[0]))
				parsed = '_' + parsed;
			parsed += ".0";
			return parsed;
		}

		/// <summary>
		/// This function strips the directory from a file name and slices the rest up
		/// using the _ and . separators.  The first part is returned, unless it is empty
		/// or starts with _, in which case the second part is returned.
		/// </summary>
		/// <param name="name"> The file name to be parsed </param>
		/// <returns> The parsed name </returns>
		private string nameParser(string name)
		{
			char[] delims = {'_', '.'};
			int last = name.LastIndexOfAny(new char[] {'\\', '/'});
			if(last != -1)
				name = name.Substring(last+1);

			string[] strings = name.Split(delims);
			
			// A name like "_a.0" splits to "", "a", "0", so "a" is returned; a file with no
			// separator and a leading underscore would leave strings[1] out of range.
			return (strings[0].Length == 0 || strings[0][0] == '_') ? strings[1] : strings[0];
		}
	}
}
