/*
 * Sends Console output to a newly created or overwritten file, flushed on each write, until
 * Dispose restores the previous writer.
 */
using System;
using System.IO;

namespace RedirectIO
{
	public class OutToFile : IDisposable
	{
		StreamWriter fileOutput;
		TextWriter oldOutput;

		public OutToFile(string outFileName)
		{
			oldOutput = Console.Out;
			fileOutput = new StreamWriter(new FileStream(outFileName, FileMode.Create));
			fileOutput.AutoFlush = true;
			Console.SetOut(fileOutput);
		}

		public void Dispose()
		{
			Console.SetOut(oldOutput);
			fileOutput.Close();
		}
	}
}
