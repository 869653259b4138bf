/*
 * Each test gets a new folder under the temp path holding in/a.txt and in/sub/b.bin, and cleanup
 * deletes it with all its contents. The tests call Zipper and check the progress calls, entry
 * counts, paths written and bytes copied, plus the exceptions for an entry leading outside the
 * target and for a missing output folder.
 */
namespace Zipping.Tests
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using ICSharpCode.SharpZipLib.Zip;
	using Microsoft.VisualStudio.TestTools.UnitTesting;

	/// <summary>
	/// One test a job of Zipper, on files made in a temporary folder.
	/// </summary>
	[TestClass]
	public class ZipperTests
	{
		private string work;

		[TestInitialize]
		public void MakeWorkFolder()
		{
			// A random name per test keeps tests from seeing one another's files.
			work = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(Path.Combine(work, "in", "sub"));
			File.WriteAllText(Path.Combine(work, "in", "a.txt"), "first file");
			File.WriteAllBytes(Path.Combine(work, "in", "sub", "b.bin"), new byte[] { 0, 1, 2, 255 });
		}

		[TestCleanup]
		public void RemoveWorkFolder()
		{
			Directory.Delete(work, true);
		}

		[TestMethod]
		public void ZipFolderUnZipWithPathsGivesSameBytes()
		{
			string source = Path.Combine(work, "in");
			string archive = Path.Combine(work, "out.zip");
			List<string> progress = new List<string>();
			Zipper.Zip(source, archive, 9, (index, count) => progress.Add(index + "/" + count));
			// Two files are zipped, so the callback is expected to get a 1-based index and the
			// total: 1/2, then 2/2.
			CollectionAssert.AreEqual(new[] { "1/2", "2/2" }, progress);

			string dest = Path.Combine(work, "dest");
			// The test never creates dest, so UnZip with paths is expected to make the folders it
			// writes into.
			string[] written = Zipper.UnZip(archive, dest, true);
			Assert.AreEqual(2, written.Length);
			foreach (string original in new[] { Path.Combine(source, "a.txt"), Path.Combine(source, "sub", "b.bin") })
			{
				// Stored without the root, so the copy lies below dest at the original's full path.
				string copy = Path.Combine(dest, original.Substring(Path.GetPathRoot(original).Length));
				CollectionAssert.Contains(written, copy);
				CollectionAssert.AreEqual(File.ReadAllBytes(original), File.ReadAllBytes(copy));
			}
		}

		[TestMethod]
		public void ZipFolderWithFilterTakesMatchingFilesOnly()
		{
			string archive = Path.Combine(work, "out.zip");
			// Only sub/b.bin matches *.bin, so the filter is expected to reach into subfolders and
			// give exactly one entry.
			Zipper.Zip(Path.Combine(work, "in"), "*.bin", archive, 1);
			Assert.AreEqual(1, Zipper.CountEntries(archive));
		}

		[TestMethod]
		public void ZipFileListWithoutPathsUnZipFlat()
		{
			string archive = Path.Combine(work, "out.zip");
			string[] files = { Path.Combine(work, "in", "sub", "b.bin"), Path.Combine(work, "missing.txt") };
			// missing.txt is never created, and the test expects Zip to skip it rather than throw,
			// given a null callback.
			Zipper.Zip(files, archive, 5, null, false);

			string dest = Path.Combine(work, "dest");
			Directory.CreateDirectory(dest);
			string[] written = Zipper.UnZip(archive, dest, false);
			// Flat unzip drops the in/sub folders, so b.bin lands directly in dest.
			CollectionAssert.AreEqual(new[] { Path.Combine(dest, "b.bin") }, written);
			CollectionAssert.AreEqual(new byte[] { 0, 1, 2, 255 }, File.ReadAllBytes(written[0]));
		}

		[TestMethod]
		public void CountEntriesOfArchiveAndOfTextFile()
		{
			string archive = Path.Combine(work, "out.zip");
			Zipper.Zip(Path.Combine(work, "in"), archive, 5);
			Assert.AreEqual(2, Zipper.CountEntries(archive));
			// A plain text file is not an archive, and the expected result is the BAD_FILE value
			// rather than an exception.
			Assert.AreEqual(Zipper.BAD_FILE, Zipper.CountEntries(Path.Combine(work, "in", "a.txt")));
		}

		[TestMethod]
		public void UnZipRefusesEntryOutsideTarget()
		{
			string archive = Path.Combine(work, "evil.zip");
			using (ZipOutputStream zipOut = new ZipOutputStream(File.Create(archive)))
			{
				// Resolved against dest, this name points to work/evil.txt, one level above the
				// target.
				zipOut.PutNextEntry(new ZipEntry("../evil.txt"));
				zipOut.Write(new byte[] { 1 }, 0, 1);
			}

			string dest = Path.Combine(work, "dest");
			Assert.ThrowsExactly<InvalidDataException>(() => Zipper.UnZip(archive, dest, true));
			// Besides the exception, nothing may have been written outside dest.
			Assert.IsFalse(File.Exists(Path.Combine(work, "evil.txt")));
		}

		[TestMethod]
		public void ZipIntoMissingFolderThrowsZipException()
		{
			string archive = Path.Combine(work, "nowhere", "out.zip");
			// The name is qualified because SharpZipLib, imported above, also has a ZipException;
			// the folder error is expected as its inner exception.
			Zipping.ZipException thrown = Assert.ThrowsExactly<Zipping.ZipException>(() => Zipper.Zip(Path.Combine(work, "in"), archive, 5));
			Assert.IsInstanceOfType(thrown.InnerException, typeof(DirectoryNotFoundException));
		}
	}
}
