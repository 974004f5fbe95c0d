/*
 * Holds four byte values that name two part indexes and two bit numbers, read by
 * LicenseValidator.ApplyBitLocation through the get_ accessor methods. Each get_/set_ pair reads
 * or writes a single field, so an instance can be built with all four values at once or filled in
 * one at a time after construction. The class keeps no other state and does no checking of the
 * values it stores.
 */
using System.Security.Cryptography;





/// <summary>
/// A pair of bit positions within the parts of an activation code.
/// </summary>
public class BitLocation
{
	/// <summary>
	/// Index into the array of code parts; ApplyBitLocation pairs it with secondBit, not with
	/// firstBit.
	/// </summary>
	protected byte firstIndex;

	/// <summary>
	/// Bit number tested in the part at secondIndex; only 0 to 31 name a bit inside the uint that
	/// ParseHexUInt32 returns.
	/// </summary>
	protected byte firstBit;

	/// <summary>
	/// Index of the second part; like firstIndex it must be below the length of the parts array or
	/// the lookup throws.
	/// </summary>
	protected byte secondIndex;

	protected byte secondBit;



	/// <summary>
	/// Constructor.
	/// </summary>
	public BitLocation()
	{
		// Every position defaults to part 0, bit 0.
		this.firstIndex = 0;
		this.firstBit = 0;
		this.secondIndex = 0;
		this.secondBit = 0;
	}



	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="firstIndex"></param>
	/// <param name="firstBit"></param>
	/// <param name="secondIndex"></param>
	/// <param name="secondBit"></param>
	public BitLocation(byte firstIndex, byte firstBit, byte secondIndex, byte secondBit)
	{
		this.firstIndex = firstIndex;
		this.firstBit = firstBit;
		this.secondIndex = secondIndex;
		this.secondBit = secondBit;
	}


	/// <summary>
	/// 
	/// </summary>
	/// <returns></returns>
	[System.Runtime.CompilerServices.SpecialName]
	public byte get_FirstIndex()
	{
		return this.firstIndex;
	}


	/// <summary>
	/// 
	/// </summary>
	/// <param name="value"></param>
	[System.Runtime.CompilerServices.SpecialName]
	public void set_FirstIndex(byte value)
	{
		this.firstIndex = value;
	}


	/// <summary>
	/// 
	/// </summary>
	/// <returns></returns>
	[System.Runtime.CompilerServices.SpecialName]
	public byte get_FirstBit()
	{
		return this.firstBit;
	}


	/// <summary>
	/// 
	/// </summary>
	/// <param name="value"></param>
	[System.Runtime.CompilerServices.SpecialName]
	public void set_FirstBit(byte value)
	{
		this.firstBit = value;
	}


	/// <summary>
	/// 
	/// </summary>
	/// <returns></returns>
	[System.Runtime.CompilerServices.SpecialName]
	public byte get_SecondIndex()
	{
		return this.secondIndex;
	}


	/// <summary>
	/// 
	/// </summary>
	/// <param name="value"></param>
	[System.Runtime.CompilerServices.SpecialName]
	public void set_SecondIndex(byte value)
	{
		this.secondIndex = value;
	}


	/// <summary>
	/// 
	/// </summary>
	/// <returns></returns>
	[System.Runtime.CompilerServices.SpecialName]
	public byte get_SecondBit()
	{
		return this.secondBit;
	}


	/// <summary>
	/// 
	/// </summary>
	/// <param name="value"></param>
	[System.Runtime.CompilerServices.SpecialName]
	public void set_SecondBit(byte value)
	{
		this.secondBit = value;
	}
}
