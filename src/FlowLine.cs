using System;
using System.Collections.Generic;
using TatukGIS.NDK;

internal class FlowLine
{
}

internal class FlowLineIndex
{
}

internal class FlowLineMerger
{
}
