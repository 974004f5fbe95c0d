/*
 * Pairs two objects, such as a transect station and elevation; a null half prints as empty text.
 */
namespace PCSWMM.Scripts
{
    public class PyPair
    {
        public object X;
        public object Y;

        public PyPair(object x, object y)
        {
            X = x;
            Y = y;
        }

        public override string ToString()
        {
            return X?.ToString() + ", " + Y?.ToString();
        }
    }
}
