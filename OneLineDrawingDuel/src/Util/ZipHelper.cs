/*
 * Converts text to and from a zip archive holding one entry, with Base64 variants for transport as
 * strings. Zip writes the text as UTF-8 without a byte-order mark. Unzip reads the first entry
 * back with the same encoding, so the two methods round-trip a string.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace OneLineDrawingDuel.Util {
    public static class ZipHelper {
        public static byte[] Zip(string textToZip) {
            using(var outStream = new MemoryStream()) {
                // leaveOpen is true, so outStream stays usable after the archive is disposed.
                // Disposing the archive writes the archive's closing records, so ToArray must run
                // after this block ends.
                using (var archive = new ZipArchive(outStream, ZipArchiveMode.Create, true)) {
                    using (var entryStream = archive.CreateEntry("zipped.txt").Open()) {
                        using (var streamWriter = new StreamWriter(entryStream, new UTF8Encoding(encoderShouldEmitUTF8Identifier:false))) {
                            streamWriter.Write(textToZip);
                        }
                    }
                }
                return outStream.ToArray();
            }
        }

        public static string ZipToBase64(string textToZip) {
            return Convert.ToBase64String(Zip(textToZip));
        }

		public static string Unzip(byte[] zippedBuffer) {
            using (var zippedStream = new MemoryStream(zippedBuffer)) {
                using (var archive = new ZipArchive(zippedStream)) {
                    // Only the first entry is read; an archive with no entries makes Unzip return
                    // null.
                    var entry = archive.Entries.FirstOrDefault();

                    if (entry != null) {
						using (var unzippedStream = entry.Open()) {
							using (var ms = new MemoryStream()) {
								unzippedStream.CopyTo(ms);
								var unzippedBuffer = ms.ToArray();
								return new UTF8Encoding(encoderShouldEmitUTF8Identifier:false).GetString(unzippedBuffer);
							}
						}
                    }
                    return null;
                }
            }
		}

		public static string UnzipFromBase64(string zippedBufferBase64) {
			// Malformed Base64 makes Convert.FromBase64String throw FormatException, and bytes
			// that are not a zip archive make the ZipArchive constructor throw
			// InvalidDataException.
			return Unzip(Convert.FromBase64String(zippedBufferBase64));
		}
    }
}
