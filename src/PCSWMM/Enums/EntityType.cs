/*
 * Entity categories; default(EntityType) is Nodes because it holds value 0.
 */
namespace PCSWMM.Enums
{
    internal enum EntityType
    {
        Nodes,
        Links,
        Subcatchments
    }
}
