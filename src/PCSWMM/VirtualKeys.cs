/*
 * Holds only named integer constants and no behaviour; several match the Windows virtual-key codes
 * their names suggest, such as Space 32, PageDown 34, Home 36, ArrowLeft 37 and ArrowUp 38.
 * Because they are const, their values are compiled into each caller, so changing one means
 * rebuilding callers in other assemblies.
 */
namespace PCSWMM
{
	public class VirtualKeys
	{
		/// <summary>
		/// Far below every other constant here (the next lowest is -200), so it cannot collide with
		/// them.
		/// </summary>
		public const int NoValue = -999999;

		public const int KeyX = 88;

		/// <summary>
		/// These negative values lie between -200 and -20, outside the non-negative range the key
		/// codes below use.
		/// </summary>
		public const int NegativeFifty = -50;

		public const int NegativeTwoHundred = -200;

		public const int NegativeTwenty = -20;

		public const int NegativeTwentyOne = -21;

		public const int NegativeTwentyTwo = -22;

		public const int NegativeTwentyThree = -23;

		public const int NegativeTwentyFour = -24;

		public const int NegativeTwentyFive = -25;

		public const int NegativeTwentySix = -26;

		public const int NegativeThirtyOne = -31;

		public const int NegativeThirtyTwo = -32;

		public const int NegativeThirtyThree = -33;

		public const int NegativeThirtyFour = -34;

		public const int NegativeThirtyFive = -35;

		public const int NegativeThirtySix = -36;

		public const int NegativeThirtySeven = -37;

		public const int NegativeThirtyEight = -38;

		public const int NegativeThirtyNine = -39;

		public const int Two = 2;

		public const int EightyOne = 81;

		public const int TwentyFive = 25;

		public const int TwentySeven = 27;

		public const int FiftySix = 56;

		public const int TwentyEight = 28;

		public const int Thirty = 30;

		public const int Seventy8 = 78;

		public const int Seventy9 = 79;

		public const int Eighty = 80;

		public const int PageDown = 34;

		public const int Home = 36;

		public const int ArrowLeft = 37;

		public const int ArrowUp = 38;

		/// <summary>
		/// Digits run contiguously from Digit0 (48) to Digit9 (57), so a code c is a digit when 48
		/// &lt;= c &lt;= 57.
		/// </summary>
		public const int Digit0 = 48;

		/// <summary>
		/// Letters run from KeyA (65) to KeyZ (90), 26 codes, with KeyB at 66 and KeyX at 88 inside
		/// that range.
		/// </summary>
		public const int KeyA = 65;

		public const int KeyB = 66;

		public const int KeyZ = 90;

		public const int Digit9 = 57;

		public const int Select = 41;

		public const int Pause = 19;

		public const int CapsLock = 20;

		public const int Code152 = 152;

		public const int Code141 = 141;

		public const int Space = 32;

		public const int Code94 = 94;

		public const int Code99 = 99;

		public const int Code134 = 134;

		public const int Code135 = 135;

		public const int Code138 = 138;

		public const int Code159 = 159;

		public const int Code161 = 161;

		public const int Code163 = 163;

		public const int Code165 = 165;

		public const int Code169 = 169;

		public const int Code170 = 170;

		public const int Code171 = 171;

		public const int Code172 = 172;

		public const int Code173 = 173;

		public const int Code174 = 174;

		public const int Code175 = 175;

		public const int Code176 = 176;

		public const int Code177 = 177;

		public const int Code186 = 186;

		public const int Code180 = 180;

		public const int Code181 = 181;

		public const int Code182 = 182;

		/// <summary>
		/// Minus holds -1 rather than a value in the key-code range.
		/// </summary>
		public const int Minus = -1;

		public const int Code6910 = 6910;
	}
}
