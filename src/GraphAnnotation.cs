/*
 * Holds one annotation's position, marker colour, type code and label; ToString names the type
 * through GraphAnnotationType.
 */
using System.Drawing;
using Gigasoft.ProEssentials.Enums;

internal class GraphAnnotation
{
	internal double X;

	internal double Y;

	internal Color MarkerColor;

	internal int AnnotationType;

	internal string Label;

	public override string ToString()
	{
		return string.Format("{0}: {1} ({2}, {3})", (GraphAnnotationType)AnnotationType, Label, X, Y);
	}
}
