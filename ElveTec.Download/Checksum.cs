/*
 * Returns the SHA-256 digest of a file or stream as uppercase hex digits with no dashes.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace ElveTec.Download {
	public static class Checksum {
		private static SHA256Managed Hash = new SHA256Managed();

		public static string ComputeChecksum(string FileName) {
			// The buffer holds the whole file at once, and Math.Max keeps its size at one byte for
			// an empty file.
			using(BufferedStream File = new BufferedStream(System.IO.File.OpenRead(FileName), (int)Math.Max(1L, new FileInfo(FileName).Length))) {
				return ComputeChecksum(File);
			}
		}

		public static string ComputeChecksum(Stream S) {
			return BitConverter.ToString(Hash.ComputeHash(S)).Replace("-", string.Empty);
		}
	}
}
