/*
 * Four distinct values, 0 to 3; A, B and C are aliases.
 */
namespace PCSWMM.Enums
{
    public enum DataType
    {
        Alpha,
        Beta,
        Gamma,
        Missing,
        /// <summary>
        /// A shares 0 with Alpha, so Enum.ToString on 0 may return either name.
        /// </summary>
        A = Alpha,
        B = Beta,
        C = Gamma
    }
}
