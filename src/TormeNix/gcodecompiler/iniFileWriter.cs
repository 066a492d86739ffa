/*
 * Writes a simple ini file line by line, with bracketed section headers and name=value pairs in
 * call order, writing names and values as given.
 */
using System.IO;

namespace TormeNix.gcodecompiler 
{
	public class IniFileWriter 
	{
		//------------------------------------------------------------------
		private StreamWriter file;

		//------------------------------------------------------------------
		public IniFileWriter(string filePath) 
		{
			// Creating the writer replaces any existing file; close must be called to flush the
			// text and release the file.
			file = new StreamWriter(filePath);
		}

		//------------------------------------------------------------------
		public void close() 
		{
			file.Close();
		}

		//------------------------------------------------------------------
		public void section(string name) 
		{
			file.WriteLine("[{0}]", name);
		}

		//------------------------------------------------------------------
		public void parameter(string name, string value) 
		{
			file.WriteLine("{0}={1}", name, value);
		}

		//------------------------------------------------------------------
		public void parameter(string name, int value) 
		{
			file.WriteLine("{0}={1}", name, value);
		}
	}
}
