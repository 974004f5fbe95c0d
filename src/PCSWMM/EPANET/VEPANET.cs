/*
 * Explicit values 0 and 1 fix each member's integer regardless of declaration order.
 */
namespace PCSWMM.EPANET
{
    public enum VEPANET
    {
        EPANET2_0_12 = 0,
        EPANET2_2 = 1
    }
}
