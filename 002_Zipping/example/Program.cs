namespace Zipping.Example
{
	using System;

	/// <summary>
	/// Zips a folder, counts the archive's entries and unzips it with paths:
	/// ZippingExample FOLDER ARCHIVE DESTINATION
	/// </summary>
	public class Program
	{
		public static void Main(string[] args)
		{
			Zipper.Zip(args[0], args[1], 6, (index, count) => Console.WriteLine("Zipping file " + index + " of " + count));
			Console.WriteLine("Entries: " + Zipper.CountEntries(args[1]));
			foreach (string file in Zipper.UnZip(args[1], args[2], true))
			{
				Console.WriteLine(file);
			}
		}
	}
}
