/*
 * Extracts zip archives into a destination folder and builds zip archives from file lists or
 * recursive directory scans, using SharpZipLib streams. UnZip first calls CountEntries to size its
 * result array, then streams each entry out in order, checking with IsInsideFolder that every
 * directory and file path resolves under the destination. The Zip overloads all end in one worker
 * that reads each existing file twice: once to compute its CRC-32, then again after seeking back
 * to copy it into the archive stream. Failures while zipping are rethrown as ZipException.
 */
namespace Zipping 
{ 
 using ICSharpCode.SharpZipLib.Checksum;  
 using System;  
 
 using System.Collections; 
 
 using System.IO; 

 using ICSharpCode.SharpZipLib.Zip;

 


 	public class Zipper 
		{ 
 			/// <summary>
 			/// Sentinel returned by CountEntries when the archive cannot be parsed; UnZip turns it
 			/// into an InvalidDataException.
 			/// </summary>
 			public const int BAD_FILE = -1; 
 			/// <summary>
 			/// index is the 1-based number of existing files handled so far; count is the full
 			/// array length, including files that are skipped as missing.
 			/// </summary>
 			public delegate void ProgressHandler(int index, int count); 

 			/// <summary>
 			/// Returns output paths in entry order, but the array is sized by entry count, so
 			/// directory entries leave trailing null slots; an archive holding one folder and two
 			/// files yields three slots with the last null.
 			/// </summary>
 			public static string[] UnZip(string sZipFileName, string sDest, bool withPath) 
 			{ 
 				int entryCount = CountEntries(sZipFileName);
 				if (entryCount == BAD_FILE) throw new InvalidDataException("'" + sZipFileName + "' is not a zip file.");
 				string[] outPutFiles = new string[entryCount]; 
 				int outFileIndex = 0; 

 				// The actual zip reader.

 				using (ZipInputStream zipIn = new ZipInputStream(File.OpenRead(sZipFileName)))
 				{ 
 					ZipEntry theEntry; 
 					for (int i = 0 ; i < outPutFiles.Length ; i++) 
 					{ 
 						string theName; 

 						theEntry = zipIn.GetNextEntry(); 

 						if(withPath) 
 						{ 

 							//with path but first we need to check if the path exists, if not create it 

 							theName = theEntry.Name; 
 							// The containment check runs before CreateDirectory so an entry such
 							// as "../x/a.txt" aborts extraction instead of creating a folder
 							// outside sDest.
 							string dirName = Path.Combine(sDest, Path.GetDirectoryName(theEntry.Name));
 							if (!IsInsideFolder(sDest, dirName))
 							{
 								zipIn.Close();
 								throw new InvalidDataException("Entry '" + theEntry.Name + "' lies outside the target folder.");
 							}
 							Directory.CreateDirectory(dirName); 
 						} 
 						else 
 						{ 
 							// Only the file name is kept, so entries with the same name in
 							// different folders overwrite one another, because File.Create
 							// truncates.
 							theName = Path.GetFileName(theEntry.Name); 
 						} 



 						// only go forward with files :) 

 						if (theName != string.Empty && !theEntry.IsDirectory) 
 						{ 
 							// Checked again because the full file path, not just its directory,
 							// decides where bytes land.
 							string fileName = Path.Combine(sDest, theName);
 							if (!IsInsideFolder(sDest, fileName))
 							{
 								zipIn.Close();
 								throw new InvalidDataException("Entry '" + theEntry.Name + "' lies outside the target folder.");
 							}

 							// create all the output files using a file stream.
							using (FileStream streamWriter = File.Create(fileName))
							{

								int size = 2048;
								byte[] data = new byte[2048];
								while (true)
								{
									// Read returns 0 at the end of the current entry, so this loop
									// copies exactly one entry.
									size = zipIn.Read(data, 0, data.Length);
									if (size > 0)
									{
										streamWriter.Write(data, 0, size);
									}
									else
									{
										break;
									}
								}
								streamWriter.Close();
							}

 							// The index advances only for written files, which is why skipped
 							// entries leave unused slots at the end.
 							outPutFiles[outFileIndex++] = fileName; 

 						} 

 					} 
 					zipIn.Close();
 				} 

 				return outPutFiles; 
 			} 

 			/// <summary>
 			/// Both paths are made absolute and the root gets a trailing separator, so "C:\out"
 			/// does not match "C:\outside"; the equality test accepts the folder itself. Comparison
 			/// ignores case, and empty input means the current directory.
 			/// </summary>
 			private static bool IsInsideFolder(string folder, string target)
 			{
 				string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
 				string sep = Path.DirectorySeparatorChar.ToString();
 				if (!root.EndsWith(sep)) root += sep;
 				string full = Path.GetFullPath(string.IsNullOrEmpty(target) ? "." : target);
 				return (full + sep).Equals(root, StringComparison.OrdinalIgnoreCase)
 					|| full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
 			}

 			public static void UnZip(string sZipFileName, string sDest) 
 			{ 
 				UnZip(sZipFileName, sDest, true); 
 			} 

 			/// <summary>
 			/// ZipFile reads the archive's central directory, so any parse failure returns
 			/// BAD_FILE; an error opening the file itself still propagates. Size counts directory
 			/// entries too.
 			/// </summary>
 			public static int CountEntries(string sZipFileName) 
 			{ 
 				int count; 

 				var fileStream = File.OpenRead(sZipFileName);
 				ZipFile zipFile;
 				try
 				{
 					zipFile = new ZipFile(fileStream);
 				}
 				catch
 				{
 					// could not read zip file ..
 					fileStream.Close();
 					return BAD_FILE;
 				}

 				count = zipFile.Size; 
 				zipFile.Close(); 
 				return count; 
 			} 

 			private static void OnProgress() 
 			{ 

 			} 

 			/// <summary>
 			/// Directory overloads collect files recursively; a path that does not exist yields an
 			/// empty list and so an archive with no entries.
 			/// </summary>
 			public static void Zip(string path, string zipFileName, int compressionLevel) 
 			{ 
 				Zip(GetFileNameArray(path, "*"), zipFileName, compressionLevel, null); 
 			} 

 			public static void Zip(string path, string zipFileName, int compressionLevel, ProgressHandler progDelegate) 
 			{ 
 				Zip(GetFileNameArray(path, "*"), zipFileName, compressionLevel, progDelegate); 
 			} 

 			public static void Zip(string path, string filter, string zipFileName, int compressionLevel) 
 			{ 
 				Zip(GetFileNameArray(path, filter), zipFileName, compressionLevel, null); 
 			} 

 			public static void Zip(string path, string filter, string zipFileName, int compressionLevel, ProgressHandler progDelegate) 
 			{ 
 				Zip(GetFileNameArray(path, filter), zipFileName, compressionLevel, progDelegate); 
 			} 

 			public static void Zip(string[] filesToZip, string zipFileName, int compressionLevel) 
 			{ 
 				Zip(filesToZip, zipFileName, compressionLevel, null); 
 			}


 			/// <summary>
 			/// storePath keeps the path minus its root as the entry name; otherwise only the file
 			/// name is stored. Names that are not existing files are skipped silently.
 			/// </summary>
 			public static void Zip(string[] filesToZip, string zipFileName, int compressionLevel, ProgressHandler progDelegate, bool storePath)
 			{
 				ZipOutputStream ZipStream = null;
 				FileStream FileStream     = null;

 				try
 				{
 					// Compute checksum.
 					Crc32 crc32 = new Crc32();

 					// Create a new stream.
 					ZipStream = new ZipOutputStream(File.Create(zipFileName));

 					// Set the compression level.
 					ZipStream.SetLevel(compressionLevel);
 					// Counts only files that exist, so the final index can be below count.
 					int progress = 0;

 					// Walk all filenames in the given filename array.
 					foreach (string fileName in filesToZip)
 					{
 						// The file must exist.
 						if (System.IO.File.Exists(fileName))
 						{
 							// Signal progress.
 							if (progDelegate != null) progDelegate(++progress, filesToZip.Length);

 							// Init CRC checksum.
 							crc32.Reset();

 							// Open the file to zip.
 							FileStream = new FileStream(fileName,
 							                            FileMode.Open,
 							                            FileAccess.Read);

 							// Determine buffer size (1MB).
 							int bufferSize = 0x100000;

 							// New buffer.
 							byte[] buffer = new byte[bufferSize];

 							// Process all bytes in this file.
 							while (true)
 							{
 								// New size.
 								bufferSize = FileStream.Read(buffer, 0, buffer.Length);

 								// Have read this buffer.
 								if (bufferSize <= 0)
 								{
 									break;
 								}

 								// Update checksum value using the given range.
 								crc32.Update(new ArraySegment<byte>(buffer, 0, bufferSize));
 							}

 							// Example: "C:\data\a.txt" has root "C:\" of length 3, giving the
 							// entry name "data\a.txt".
 							int lengthOfPath = Path.GetPathRoot(fileName).Length;

 							// New entry.
 							ZipEntry entry;

 							if (storePath)
 							{
 								entry = new ZipEntry(fileName.Substring(lengthOfPath, fileName.Length - lengthOfPath));
 							}
 							else
 							{
 								entry = new ZipEntry(Path.GetFileName(fileName));
 							}
 							// Entries get the time of zipping, not the source file's timestamp.
 							entry.DateTime = DateTime.Now;

 							// Set stream size.
 							entry.Size = FileStream.Length;

 							// Save checksum.
 							entry.Crc = crc32.Value;

 							// Write file info.
 							ZipStream.PutNextEntry(entry);

 							// Reset buffer size.
 							bufferSize = 0x100000;

 							// Create new array.
 							buffer = new byte[bufferSize];

 							// Seek file beginning.
 							FileStream.Seek(0, SeekOrigin.Begin);

 							// Process the file again.
 							while (true)
 							{
 								// New size.
 								bufferSize = FileStream.Read(buffer, 0, buffer.Length);

 								// Have read this buffer.
 								if (bufferSize <= 0)
 								{
 									break;
 								}

 								// Write the given range to the zip stream.
 								ZipStream.Write(buffer, 0, bufferSize);
 							}

 							// Close file.
 							FileStream.Close();
 							FileStream = null;
 						}
 					}

 					// Must finish the ZipOutputStream.
 					ZipStream.Finish();

 					// Close.
 					ZipStream.Close();
 					ZipStream = null;
 				}
 				catch (Exception ex)
 				{
 					// Catch any error and clean up.
 					if (FileStream != null) FileStream.Close();
 					// The partial archive is still finished and closed so its file handle is
 					// released before the error is wrapped.
 					if (ZipStream  != null)
 					{
 						ZipStream.Finish();
 						ZipStream.Close();
 					}

 					// Forward error.
 					throw new ZipException(ex.Message, ex);
 				}
 			}

 			/// <summary>
 			/// Defaults to storing paths without their root.
 			/// </summary>
 			public static void Zip(string[] filesToZip, string zipFileName, int compressionLevel, ProgressHandler progDelegate)
 			{
 				Zip(filesToZip, zipFileName, compressionLevel, progDelegate, true);
 			}

 			/// <summary>
 			/// Lists a directory's own files first, then recurses into each subdirectory
 			/// depth-first.
 			/// </summary>
 			private static string[] GetFileNameArray(string path, string filter) 
 			{ 
 				ArrayList fileList= new ArrayList(); 

 				if (Directory.Exists(path)) 
 				{ 
 					fileList.AddRange(Directory.GetFiles(path, filter)); 

 					string[] dirs = Directory.GetDirectories(path); 

 					foreach(string dir in dirs) 
 					{ 
 						fileList.AddRange(GetFileNameArray(dir, filter)); 
 					} 
 				} 

 				return (string[])fileList.ToArray(typeof(string)); 
 			} 
 		} 
}
