/*
 * Exception type that Zipper.Zip throws, keeping the original as inner exception.
 */
namespace Zipping
{
using System;
public class ZipException : ApplicationException
{
	public ZipException (string message, Exception innerException) : base (message, innerException)
	{
	}
}
}
