/*
 * Reads a file as a sequence of records that each start with the two-byte text "UF", and wraps
 * each record's bytes in UfFileReader2. The first eight bytes locate the marker. Its offset is
 * then assumed to be the same for every later record, and the record length is taken from the two
 * bytes after the marker. LoadRecords reads a whole file from the stored path, while ReadRecord
 * reads only the first record from a reader it is given.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PCSWMM
{
    internal class UfFileReader
    {
        private string filePath;
        private List<UfFileReader2> records;
        private int recordCount;

        internal UfFileReader(string path)
        {
            this.filePath = path;
        }

        /// <summary>
        /// Rewinds to the start, so the first record is returned whatever the reader's position.
        /// Returns null when the first eight bytes hold no marker or when fewer than eight bytes
        /// could be read.
        /// </summary>
        internal static UfFileReader2 ReadRecord(System.IO.BinaryReader binaryReader)
        {
            byte[] array = null;

            binaryReader.BaseStream.Position = 0L;
            array = binaryReader.ReadBytes(8);
            int markerOffset;
            if (!UfFileReader.TryFindMarker(array, out markerOffset))
            {
                return null;
            }

            UfFileReader2 record = null;
            if (array.Length == 8)
            {
                record = new UfFileReader2(UfFileReader.ReadRecordBytes(binaryReader, array, markerOffset));
            }
            return record;
        }

        private static byte[] ReadRecordBytes(System.IO.BinaryReader binaryReader, byte[] header, int markerOffset)
        {
            // The length is in 16-bit words, taken from the two bytes after the marker, reversed
            // before ToInt16 and then doubled. For example, bytes 0x01 then 0x00 become 256 words
            // on a little-endian machine, so 512 bytes are read.
            int num = (int)System.BitConverter.ToInt16(new byte[]
			{
                header[markerOffset + 3],
                header[markerOffset + 2]
			}, 0) * 2;
            int num2 = header.Length - markerOffset;
            // Steps back over the bytes read from the marker onward, so the record is read
            // starting at the marker; with markerOffset 4, that means 4 bytes.
            binaryReader.BaseStream.Position -= (long)num2;
            return binaryReader.ReadBytes(num);
        }

        internal void LoadRecords()
        {
            this.records = new List<UfFileReader2>();
            byte[] array;
            using (System.IO.FileStream fileStream = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                using (System.IO.BinaryReader binaryReader = new System.IO.BinaryReader(fileStream))
                {
                    array = binaryReader.ReadBytes(8);
                    int markerOffset;
                    if (!UfFileReader.TryFindMarker(array, out markerOffset))
                    {
                        return;
                    }

                    // Stops when fewer than 8 bytes remain, or when the next 8 bytes do not have the
                    // marker at the same offset as the first record.
                    while (array.Length == 8 && array[markerOffset] == (byte)'U' && array[markerOffset + 1] == (byte)'F')
                    {
                        byte[] recordBytes = UfFileReader.ReadRecordBytes(binaryReader, array, markerOffset);
                        this.records.Add(new UfFileReader2(recordBytes));
                        // Skips markerOffset bytes after the record, so the next eight bytes again
                        // carry markerOffset bytes before the marker, as the loop test expects.
                        binaryReader.ReadBytes(markerOffset);
                        array = binaryReader.ReadBytes(8);
                    }
                }
            }

            // recordCount is set before CollectSweepNumbers, which sizes its array from it.
            this.recordCount = this.records.Count;
            this.CollectSweepNumbers();
        }

        private void CollectSweepNumbers()
        {
            int[] array = new int[this.recordCount];
            for (int i = 0; i < this.records.Count; i++)
            {
                array[i] = this.records[i].GetSweepNumber();
            }
        }

        private static bool TryFindMarker(byte[] header, out int markerOffset)
        {
            string @string = System.Text.Encoding.ASCII.GetString(header);
            // ASCII decoding keeps one character per byte, so the string index is also the byte
            // offset.
            markerOffset = @string.IndexOf("UF");
            return markerOffset >= 0;
        }
    }
}
