/*
 * Metadata fields; Name is zero and Interpreter is three.
 */
namespace PCSWMM.Scripts
{
    internal enum MetadataType
    {
        Name,
        Description,
        Tag,
        Interpreter
    }
}
