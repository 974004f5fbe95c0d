public class InpReaderBase
{
}
