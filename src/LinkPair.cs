/*
 * Groups two TLink values into one pair; both fields stay publicly writable after construction.
 */
using PCSWMM;

public class LinkPair
{
    public TLink FirstLink;

    public TLink SecondLink;

    public LinkPair(TLink firstLink, TLink secondLink)
    {
        FirstLink = firstLink;
        SecondLink = secondLink;
    }
}
