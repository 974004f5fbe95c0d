public enum FileFormat
{
}
