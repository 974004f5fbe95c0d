/*
 * Provides the parsing, formatting and checksum helpers used with license activation codes: hex
 * text to and from integers, an MD5 hex digest, a bitwise CRC-16, and splitting and joining of
 * bytes. The constructor fills bitLocations with seven fixed BitLocation entries in a set order.
 * ApplyBitLocation rewrites entries of a code that SplitLicenseKey has split into seven pieces.
 * Most helpers are static and keep no state; the bit location list is the main instance state.
 */
using System;
using System.Collections;
using System.Text;
using System.Security.Cryptography;


using PCSWMM;



/// <summary>
/// Helpers for checking license activation codes.
/// </summary>
public class LicenseValidator
{

	protected const int TotalBits = 34;



	protected DateTime unixEpoch;
	protected ArrayList bitLocations;



	/// <summary>
	/// Constructor. This defines the encoding method for the activation code.
	/// </summary>
	public LicenseValidator()
	{
		this.unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		// Capacity 7 matches the seven entries added below; the list still grows if more are
		// added.
		this.bitLocations = new ArrayList(7);
		// Each entry is (firstIndex, firstBit, secondIndex, secondBit); every part index used is 0
		// to 3, inside the seven parts SplitLicenseKey requires.
		this.AddBitLocation(new BitLocation(0, 0, 1, 0));
		this.AddBitLocation(new BitLocation(0, 2, 1, 1));
		this.AddBitLocation(new BitLocation(0, 4, 2, 0));
		this.AddBitLocation(new BitLocation(0, 5, 2, 1));
		this.AddBitLocation(new BitLocation(2, 0, 3, 0));
		this.AddBitLocation(new BitLocation(2, 6, 3, 1));
		this.AddBitLocation(new BitLocation(2, 7, 1, 3));
	}



	/// <summary>
	/// Always returns true. Internal use only.
	/// </summary>
	/// <param name="license"></param>
	/// <returns></returns>
	public bool ValidateLicense(LicenseInfo license)
	{
		return true;
	}



	/// <summary>
	/// Computes a CRC-16 (polynomial 0x1021) over the Unicode bytes of the string,
	/// starting from the given seed.
	/// </summary>
	/// <param name="text"></param>
	/// <param name="seed"></param>
	/// <returns></returns>
	public ushort ComputeCrc16(string text, ushort seed)
	{
		// The running value is a uint, but each step keeps it within 16 bits, so the
		// Convert.ToUInt16 at the end cannot overflow.
		uint num = seed;
		// Encoding.Unicode is UTF-16 little-endian, so each char adds two bytes, low byte first;
		// 'A' feeds 0x41 and then 0x00.
		byte[] array = Encoding.Unicode.GetBytes(text.ToCharArray());
		foreach (byte num2 in array)
		{
			// Bits of each byte are fed least significant first, i = 0 upward.
			for (int i = 0; i < 8; i++)
			{
				uint num3 = 0;
				uint num4 = 0;
				if ((num & 0x8000) == 0x8000)
				{
					num3 = 0x8000;
				}
				if ((num2 & (1 << i)) != 0)
				{
					num4 = 0x8000;
				}
				// The feedback bit is the CRC's top bit XOR the current data bit.
				uint num5 = num3 ^ num4;
				// Dropping bit 15 before doubling is a 16-bit left shift.
				num = (num & 0x7fff) * 2;
				// Example: num 0 with data bit 1 gives feedback 0x8000, so num becomes 0 ^ 0x1021
				// = 0x1021.
				if (num5 != 0)
				{
					num ^= 0x1021;
				}
			}
		}
		return Convert.ToUInt16(num);
	}



	/// <summary>
	/// Applies a bit location to the hex parts of an activation code. Internal use only.	
	/// </summary>
	/// <param name="location"></param>
	/// <param name="parts"></param>
	protected void ApplyBitLocation(BitLocation location, ref string[] parts)
	{
		// For the part at FirstIndex it tests the bit numbered SecondBit, then sets it if it was
		// set or clears it if it was clear, which leaves the number unchanged. The part is still
		// written back through ToHexUInt32, so "0A" becomes "000a", and an odd-length or over-long
		// part parses as 0 and becomes "0000".
		if ((LicenseValidator.ParseHexUInt32(parts[location.get_FirstIndex()]) 
			& (uint) Math.Pow(2, location.get_SecondBit())) > 0)
		{
			parts[location.get_FirstIndex()] = LicenseValidator.ToHexUInt32(
				LicenseValidator.ParseHexUInt32(parts[location.get_FirstIndex()]) 
				| (uint) Math.Pow(2, location.get_SecondBit()));
		}
		else
		{
			parts[location.get_FirstIndex()] = LicenseValidator.ToHexUInt32(
				LicenseValidator.ParseHexUInt32(parts[location.get_FirstIndex()]) 
				& ~((uint) Math.Pow(2, location.get_SecondBit())));
		}
		// The part at SecondIndex gets the same treatment with FirstBit; when both indexes are
		// equal, this half sees the text that the first half rewrote.
		if ((LicenseValidator.ParseHexUInt32(parts[location.get_SecondIndex()]) 
			& (uint) Math.Pow(2, location.get_FirstBit())) > 0)
		{
			parts[location.get_SecondIndex()] = LicenseValidator.ToHexUInt32(
				LicenseValidator.ParseHexUInt32(parts[location.get_SecondIndex()]) 
				| (uint) Math.Pow(2, location.get_FirstBit()));
		}
		else
		{
			parts[location.get_SecondIndex()] = LicenseValidator.ToHexUInt32(
				LicenseValidator.ParseHexUInt32(parts[location.get_SecondIndex()]) & ~((uint) Math.Pow(
				2, location.get_FirstBit())));
		}

	}



	/// <summary>
	/// Clears the bit locations of the class. Internal use only.
	/// </summary>
	protected void ClearBitLocations()
	{
		this.bitLocations.Clear();
	}



	/// <summary>
	/// Adds a bit location to the list. Internal use only.
	/// </summary>
	/// <param name="location"></param>
	protected void AddBitLocation(BitLocation location)
	{
		this.bitLocations.Add(location);
	}



	///<summary>
	///Returns the string reversed. Internal use only.
	///</summary>
	///<param name="text"></param>
	///<returns></returns>
	protected string ReverseString(string text)
	{
		// Reverses UTF-16 code units, so a surrogate pair comes out with its halves swapped.
		char[] array = text.ToCharArray();
		System.Array.Reverse(array);
		return new string(array);
	}



	/// <summary>
	/// Returns an string[] of the activation code, after '-' based splitting. Internal use only.
	/// </summary>
	/// <returns></returns>
	protected string[] SplitLicenseKey(string key)
	{
		// Splits on every hyphen and keeps empty pieces, so a key needs exactly six hyphens;
		// "a-b--c" gives four pieces and throws.
		string[] ss = key.Split(new Char[] {'-'});
		if (ss.Length != 7)
		{
            throw new LicenseManagerException(Localizer2.GetLocalizedString("5549"));
		}
		return ss;

	}



	/// <summary>
	/// Conversion into MD5...
	/// </summary>
	/// <param name="text"></param>
	/// <returns></returns>
	public static string ComputeMd5Hex(string text)
	{ 
		MD5CryptoServiceProvider x = new MD5CryptoServiceProvider();
		// Hashes UTF-8 bytes, whereas ComputeCrc16 hashes UTF-16, so the two see different byte
		// streams for the same text.
		byte[] bs = System.Text.Encoding.UTF8.GetBytes(text);
		// The digest is 16 bytes, giving 32 lowercase hex characters.
		return LicenseValidator.ToHexString(x.ComputeHash(bs));

	} 



	/// <summary>
	/// Takes the input hex string and returns its uint value.
	/// </summary>
	/// <param name="hex"></param>
	/// <returns></returns>
	public static uint ParseHexUInt32(string hex)
	{
		// Odd-length or longer-than-8 text returns 0 instead of failing: "a" gives 0 and "0a"
		// gives 10. Non-hex characters still make Convert.ToUInt32 throw FormatException, and null
		// throws on Length.
		if (hex.Length % 2 != 0) // must be even...
			return 0;
		if (hex.Length > 8) // must be max size of uint ... 8 
			return 0;
		return Convert.ToUInt32(hex, 16);

	}



	/// <summary>
	/// Takes the input hex string and returns its value as a long.
	/// </summary>
	/// <param name="hex"></param>
	/// <returns></returns>
	public static long ParseHexInt64(string hex)
	{
		// Goes through ParseHexUInt32, so it keeps the same length rules and never returns a
		// negative value.
		return Convert.ToInt64(LicenseValidator.ParseHexUInt32(hex));

	}



	/// <summary>
	/// Takes the input hex string and returns its short value.
	/// </summary>
	/// <param name="hex"></param>
	/// <returns></returns>
	public static short ParseHexInt16(string hex)
	{
		// Convert.ToInt16 with base 16 reads the bits as two's complement, so "ffff" returns -1
		// and "8000" returns -32768.
		if (hex.Length % 2 != 0) // must be even...
			return 0;
		if (hex.Length > 4) // must be max size of ushort ... 4 
			return 0;
		return Convert.ToInt16(hex, 16);

	}



	/// <summary>
	/// Formats a byte as a lower-case hex string.
	/// </summary>
	/// <param name="value"></param>
	/// <returns></returns>
	public static string ToHexByte(byte value)
	{
		StringBuilder bFormatted = new StringBuilder();  
		// A byte always fits in two digits, so 10 becomes "0a".
		bFormatted.AppendFormat("{0:x2}", value); 

		return  bFormatted.ToString(); 
	}



	///<summary>
	///Given an array of bytes, this is formatted and returned as a lower-case hex string.
	///</summary>
	///<param name="bytes"></param>
	///<returns></returns>
	public static string ToHexString(byte[] bytes)
	{
		StringBuilder bFormatted = new StringBuilder(); 

		// Two characters per byte; an empty array gives an empty string.
		foreach (byte x in bytes)
			bFormatted.AppendFormat("{0:x2}", x); 
		
		return  bFormatted.ToString(); 
	}



	/// <summary>
	/// Returns the hex form of the string's ASCII bytes.
	/// </summary>
	/// <param name="text"></param>
	/// <returns></returns>
	public static string ToHexAscii(string text)
	{
		// Encoding.ASCII turns each non-ASCII character into '?' (3f) before formatting.
		return LicenseValidator.ToHexString(System.Text.Encoding.ASCII.GetBytes(text));
	}



	/// <summary>
	/// Formats an ushort as hex.
	/// </summary>
	/// <param name="value"></param>
	/// <returns></returns>
	public static string ToHexUInt16(ushort value)
	{
		// x2 is only a minimum width: 255 gives "ff" and 4096 gives "1000".
		return String.Format("{0:x2}", value);
	}



	public static string ToHexInt16(short value)
	{
		// A negative short prints as its 16-bit two's complement, so -1 gives "ffff", which
		// ParseHexInt16 reads back as -1.
		return string.Format("{0:x4}", value);
	}



	/// <summary>
	/// Converts the uint parameter to its hex string.
	/// </summary>
	/// <param name="value"></param>
	/// <returns></returns>
	public static string ToHexUInt32(uint value)
	{
		// Pads to at least four digits and grows when needed: 10 gives "000a", and 0x12345 gives
		// "12345", an odd length that ParseHexUInt32 reads back as 0.
		return String.Format("{0:x4}", value);
	}



	/// <summary>
	/// Converts the long parameter to its hex string.
	/// </summary>
	/// <param name="value"></param>
	/// <returns></returns>
	public static string ToHexInt64(long value)
	{
		// A negative long prints as 16 digits of two's complement, so -1 gives "ffffffffffffffff".
		return String.Format("{0:x4}", value);
	}


    /// <summary>
    /// Converts a string to a long 
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    public static long ParseInt64(string text)
    {
        // Parses as a 32-bit int, so "3000000000" throws OverflowException even though the return
        // type is long.
        return Convert.ToInt32(text);
    }

    /// <summary>
    /// converts a string to a short
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    public static short ParseInt16(string text)
    {
        // Convert.ToInt16 returns 0 for null and throws on non-numeric text or values outside
        // -32768 to 32767.
        return Convert.ToInt16(text);
    }


	///<summary>
	///Combines two bytes into a ushort, the second one being the high byte. Internal use only.
	///</summary>
	///<param name="low"></param>
	///<param name="high"></param>
	///<returns></returns>
	public static ushort CombineBytes(byte low, byte high)
	{
		// Example: low 0x34 and high 0x12 give 0x1234; the sum always fits in 16 bits.
		return Convert.ToUInt16((high << 8)+low);
	}

	
	///<summary>
	///Returns the high byte of the input short. Internal use only.
	///</summary>
	///<param name="value"></param>
	///<returns></returns>
	public static byte GetHighByte(short value)
	{
		// The short is sign-extended to int, but the mask keeps only bits 8 to 15, so -1 gives
		// 0xFF.
		return Convert.ToByte((value & 0xFF00)>>8);
	}



	///<summary>
	///Returns the low byte of the input short. Internal use only.
	///</summary>
	///<param name="value"></param>
	///<returns></returns>
	public static byte GetLowByte(short value)
	{
		// The mask keeps the result within 0 to 255, so Convert.ToByte cannot overflow; 0x1234
		// gives 0x34.
		return Convert.ToByte(value & 0x00FF);
	}

}
