/*
 * Duplicate-handling modes embedded from a COM type library; the values 0 to 3 must match the
 * library's.
 */
namespace PISDK
{
    [System.Runtime.InteropServices.TypeIdentifier("0ee075ce-8c31-11d1-bd73-0060b0290178", "PISDK.DataMergeConstants")]
    public enum DataMergeConstants
    {
        dmReplaceDuplicates = 0,
        dmInsertDuplicates = 1,
        dmErrorDuplicates = 2,
        dmReplaceOnlyDuplicates = 3,
    }
}
