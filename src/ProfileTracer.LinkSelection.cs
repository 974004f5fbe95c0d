using System.Collections.Generic;
using PCSWMM;

public partial class ProfileTracer
{
	// The profile builder hands over the links of a path it found; the profile is built from them.
	internal bool SelectLinks(List<TLink> pathLinks) => LoadLinks(pathLinks);

	internal void ClearSelection() => ResetState();
}
