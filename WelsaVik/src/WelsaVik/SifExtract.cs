/*
 * Parses firmware image files into one contiguous byte block with its start and end address.
 * SrecData and HexData take the file one text line at a time through Update. They check each
 * record's checksum and reject any record that does not continue where the previous one ended.
 * BinData instead takes the whole stream through UpdateStream. verifyCrc then checks the collected
 * bytes against a CRC stored in their last four bytes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;

using SifManagement;

namespace WelsaVik
{
	internal abstract class ImageData
	{
		/// <summary>
		/// Begin address of the memory block after the image is parsed
		/// </summary>
		public uint beginAddress;
		/// <summary>
		/// End address of the memory block after the image is parsed
		/// </summary>
		public uint endAddress;
		/// <summary>
		/// A block of data from the image
		/// </summary>
		public List<byte> data;

		public int imageId;

		/// <summary>
		/// Process one line of the image according to the file format
		/// </summary>
		/// <param name="s">String that needs to be processed</param>
		public abstract void Update(string s);
		
		/// <summary>
		/// Process the whole image read from a stream
		/// </summary>
		/// <param name="stream">Stream that needs to be processed</param>
		public abstract void UpdateStream(Stream stream);

		public ImageData()
		{
			// beginAddress set to UInt32.MaxValue marks that no record has been parsed yet; the
			// parsers test for it to take the first record's address.
			beginAddress = UInt32.MaxValue;
			endAddress = 0;
			data = new List<byte>();
		}

		public void verifyCrc()
		{
			uint crc = UInt32.MaxValue;
			// Folds the image in little-endian 32-bit words, starting from 0xFFFFFFFF, and
			// compares the result with the last four bytes read little-endian. A 12-byte image
			// folds the words at offsets 0 and 4 and reads bytes 8 to 11 as the stored CRC. At
			// least four bytes are required, and a mismatch throws IOException.
			for (int i = 0; i < data.Count-4; i+=4)
			{
				crc = ImageData.Crc32Fast(crc, (UInt32)(data[i] | data[i+1] << 8 | data[i+2] << 16 | data[i+3] << 24 ));
			}
			uint crc_ref = (UInt32)(data[data.Count-4] | data[data.Count-3] << 8 | data[data.Count-2] << 16 | data[data.Count-1] << 24);
			if(crc_ref != crc)
			{
				throw new System.IO.IOException(string.Format("CRC mismatch. Calculated CRC: {0}, Image CRC: {1}", crc, crc_ref));
			}
		}

		public static uint Crc32Fast(uint Crc, uint Data)
        {
            uint[] table = { 0, 0x04C11DB7, 0x09823B6E, 0x0D4326D9, 0x130476DC, 0x17C56B6B,
          0x1A864DB2, 0x1E475005, 0x2608EDB8, 0x22C9F00F, 0x2F8AD6D6, 0x2B4BCB61,
         0x350C9B64, 0x31CD86D3, 0x3C8EA00A, 0x384FBDBD };
            // Mixes one 32-bit word into the running CRC, then shifts out four bits per step,
            // eight times, most significant first. Each step xors in the table entry chosen by the
            // top nibble. There is no bit reversal and no final xor.
            Crc = Crc ^ Data;
            Crc = (Crc << 4) ^ table[Crc >> 28];
            Crc = (Crc << 4) ^ table[Crc >> 28];
            Crc = (Crc << 4) ^ table[Crc >> 28];
            Crc = (Crc << 4) ^ table[Crc >> 28];
            Crc = (Crc << 4) ^ table[Crc >> 28];
            Crc = (Crc << 4) ^ table[Crc >> 28];
            Crc = (Crc << 4) ^ table[Crc >> 28];
            Crc = (Crc << 4) ^ table[Crc >> 28];

            return Crc;
        }
	}

    internal class BinData : ImageData
    {
        public override void Update(string s)
        {
        }
        /// <summary>
        /// Copies the whole stream unchanged. beginAddress and endAddress are not set here and keep
        /// their initial values.
        /// </summary>
        public override void UpdateStream(Stream stream)
        {
            byte[] bytes;
            using (var memstream = new System.IO.MemoryStream())
            {
                stream.CopyTo(memstream);
                bytes = memstream.ToArray();
            }
            this.data = new List<byte>(bytes);
        }
    }

	/// <summary>
	/// Class for processing smos srec image
	/// </summary>
	internal class SrecData : ImageData
	{
		public override void Update(string s)
		{
			// The checksum is checked for every record type. S1, S2 and S3 differ only in address
			// width (2, 3 or 4 bytes), and other record types pass without effect.
			if (!verifyChecksum(s))
			{
				throw new System.IO.IOException("Checksum error");
			}

			if (s.Substring(0,2) == "S3")
			{
				parseSrecString(s, 4);
				return;
			}
			if (s.Substring(0,2) == "S2")
			{
				parseSrecString(s, 3);
				return;

			}
			if (s.Substring(0,2) == "S1")
			{
				parseSrecString(s, 2);
				return;
			}
		}
		public override void UpdateStream(Stream stream)
        {
        }

		private void parseSrecString(string s, uint addressLength)
		{
			// The count byte covers the address, data and checksum bytes, so the data length is
			// count minus address bytes minus 1. For example, an S1 record with count 0x13 carries
			// 19 - 2 - 1 = 16 data bytes.
			uint bytes = uint.Parse(s.Substring(2,2), System.Globalization.NumberStyles.AllowHexSpecifier) - addressLength - 1;
			uint address = uint.Parse(s.Substring(4,(int)addressLength*2), System.Globalization.NumberStyles.AllowHexSpecifier);
			// Records must be contiguous: each record after the first has to start at the previous
			// endAddress, or an IOException is thrown.
			if (beginAddress == UInt32.MaxValue)
			{
				beginAddress = address;
			}
			else if (address != endAddress)
			{
				throw new System.IO.IOException("Address jump detected");
			}
			endAddress = address + bytes;
			for (int i = 0; i < bytes; i++)
			{
				// Data hex pairs start after the two-character type, the count pair and the
				// address digits.
				byte tmp = byte.Parse(s.Substring(i*2+4+(int)addressLength*2,2), System.Globalization.NumberStyles.AllowHexSpecifier);
				data.Add(tmp);
			}
		}

		private bool verifyChecksum(string s)
		{
			try
			{
				uint bytes = uint.Parse(s.Substring(2,2), System.Globalization.NumberStyles.AllowHexSpecifier);
				byte check = byte.Parse(s.Substring(2+(int)bytes*2,2), System.Globalization.NumberStyles.AllowHexSpecifier);
				byte calc = 0;
				// Sums the count byte and the bytes after it up to the checksum, then takes the
				// ones' complement of the low 8 bits. Any parse error, such as a line too short
				// for its count, counts as a mismatch.
				for (int i = 0; i < bytes; i++)
				{
					calc += (byte.Parse(s.Substring(i*2+2,2), System.Globalization.NumberStyles.AllowHexSpecifier));
				}
				calc = (byte)~calc;
				if (check == calc)
				{
					return true;
				}
				return false;
			}
			catch (Exception e)
			{
				return false;
			}
		}
	}

	/// <summary>
	/// Class for processing smos hex image
	/// </summary>
	internal class HexData : ImageData
	{
		/// <summary>
		/// Upper address set by record types 02 to 05 and added to the 16-bit address of every
		/// later data record. It stays in effect across lines until the next such record.
		/// </summary>
		uint addressOffset;

		public override void Update(string s)
		{
			// Lines that do not start with ':' are ignored.
			if (s[0] == ':')
			{
				if (!verifyChecksum(s))
				{
					throw new System.IO.IOException("Checksum error");
				}
				// The record type is parsed as decimal digits; for types 00 to 05 this equals the
				// hex value.
				byte recordType = byte.Parse(s.Substring(7,2));
				if (recordType == 0x00)
				{
					parseHexString(s);
					return;
				}
				if (recordType == 0x01)
				{
					verifyChecksum(s);
					return;
				}
				if (recordType == 0x02)
				{
					// Type 02 holds a segment, which counts in 16-byte steps; types 03 to 05 load
					// the upper address word as 4 hex digits shifted left by 16. Start-address
					// records therefore also change addressOffset.
					addressOffset = (uint.Parse(s.Substring(9, 4), System.Globalization.NumberStyles.AllowHexSpecifier) << 4);
					return;
				}
				if (recordType == 0x03)
				{
					addressOffset = (uint.Parse(s.Substring(9, 4), System.Globalization.NumberStyles.AllowHexSpecifier) << 16);
					return;
				}
				if (recordType == 0x04)
				{
					addressOffset = (uint.Parse(s.Substring(9, 4), System.Globalization.NumberStyles.AllowHexSpecifier) << 16);
					return;
				}
				if (recordType == 0x05)
				{
					addressOffset = (uint.Parse(s.Substring(9, 4), System.Globalization.NumberStyles.AllowHexSpecifier) << 16);
				}
			}
		}
		public override void UpdateStream(Stream stream)
        {
        }

		private void parseHexString(string s)
		{
		uint bytes = uint.Parse(s.Substring(1,2), System.Globalization.NumberStyles.AllowHexSpecifier);
		// Line layout is ':', count (2 hex digits), address (4 hex digits), type (2), data,
		// checksum. For example, ':10010000...' yields 16 bytes at 0x0100 plus addressOffset.
		uint address = uint.Parse(s.Substring(3,4), System.Globalization.NumberStyles.AllowHexSpecifier);
		if (beginAddress == UInt32.MaxValue)
		{
			beginAddress = address + addressOffset;
		}
		else if (address + addressOffset != endAddress)
		{
			throw new System.IO.IOException("Address jump detected");
		}

		for (int i = 0; i < bytes; i++)
		{
				byte tmp = byte.Parse(s.Substring(i*2+9,2), System.Globalization.NumberStyles.AllowHexSpecifier);
				data.Add(tmp);
        }

				// Set after the data is read, so the next record must start right after this one.
				endAddress = address + bytes + addressOffset;
		}

		private bool verifyChecksum(string s)
		{
			try
			{
				uint bytes = uint.Parse(s.Substring(1,2), System.Globalization.NumberStyles.AllowHexSpecifier);
				byte check = byte.Parse(s.Substring(9+(int)bytes*2,2), System.Globalization.NumberStyles.AllowHexSpecifier);
				byte calc = 0;
				for (int i = 0; i < bytes+4; i++)
				{
					// Adds the two's complement of each count, address, type and data byte, which
					// equals the negated sum modulo 256, then compares the result with the
					// checksum byte.
					calc += (byte)((byte.Parse(s.Substring(i*2+1,2), System.Globalization.NumberStyles.AllowHexSpecifier) ^ 0xFF)+1);
				}
				if (check == calc)
				{
					return true;
				}
				return false;
			}
			catch (Exception e)
			{
				return false;
			}
		}
	}
}
