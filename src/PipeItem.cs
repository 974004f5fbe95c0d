/*
 * Converts an imported pipe into a TLink that is added to the project, with node names passed
 * through the separator replacement. The link also gets the key, length, optional shape keys,
 * description, offset and vertices, and then cross-section fields chosen by Layout.
 * ReverseDirection swaps the end nodes and the two shape keys and reverses the vertices, so the
 * data stays consistent with the new direction.
 */
using PCSWMM;
using System;
using System.Collections.Generic;

internal class PipeItem : ImportItem
{
	internal string FromNodeName;

	internal string ToNodeName;

	internal double Length;

	internal double ExtraValue;

	internal string Description;

	internal PipeLayoutKind Layout;

	internal double Height;

	internal double MaxDepth;

	internal double Offset;

	internal double FullDepth;

	internal List<Vertex> Vertices;

	internal string ShapeKey;

	internal string ShapeKeyAlt;

	internal PipeItem()
	{
		Vertices = new List<Vertex>();
		Layout = PipeLayoutKind.Option0;
	}

	/// <summary>
	/// Each call creates a new link with the project's link defaults; the caller adds it to its list.
	/// </summary>
	public override TObject FindObject(TProject project)
	{
		TLink tLink = new TLink(8);
		project.AddObject(tLink);
		tLink.ID = GetSafeId();
		tLink.Node1 = AppHelpers.ReplaceSeparatorsWithUnderscore(FromNodeName);
		tLink.Node2 = AppHelpers.ReplaceSeparatorsWithUnderscore(ToNodeName);
		tLink.Data[3] = GetKey();
		tLink.Data[5] = Length.ToString();
		if (ShapeKey != null)
		{
			tLink.Data[7] = ShapeKey;
		}
		if (ShapeKeyAlt != null)
		{
			tLink.Data[8] = ShapeKeyAlt;
		}
		if (!string.IsNullOrEmpty(Description))
		{
			tLink.Data[6] = Description;
		}
		// Only a positive offset is written; zero or less leaves the field as it was.
		if (Offset > 0.0)
		{
			tLink.Data[9] = Offset.ToString();
		}
		tLink.VList = Vertices;
		ApplyCrossSection(tLink);
		return tLink;
	}

	internal void ReverseDirection()
	{
		string text = FromNodeName;
		FromNodeName = ToNodeName;
		ToNodeName = text;
		text = ShapeKey;
		ShapeKey = ShapeKeyAlt;
		ShapeKeyAlt = text;
		Vertices.Reverse();
	}

	private void ApplyCrossSection(TLink link)
	{
		link.Data[17] = Height.ToString();
		link.Data[18] = MaxDepth.ToString();
		switch (Layout)
		{
		// Any other layout keeps only the height and depth values.
		default:
			return;
		case PipeLayoutKind.Option0:
			link.Data[16] = FormXsect.GetShapeName(7);
			return;
		case PipeLayoutKind.Option1:
			link.Data[16] = FormXsect.GetShapeName(10);
			return;
		case PipeLayoutKind.Option2:
			// If depth equals height, the second shape is used.
			if (MaxDepth > Height)
			{
				link.Data[16] = FormXsect.GetShapeName(11);
			}
			else
			{
				link.Data[16] = FormXsect.GetShapeName(12);
			}
			return;
		case PipeLayoutKind.Option3:
			if (FullDepth > MaxDepth)
			{
				link.Data[16] = FormXsect.GetShapeName(1);
				// This is half the excess depth, scaled by Height when Height is positive. For
				// example, FullDepth 1.2, MaxDepth 0.8 and Height 2 give 0.2 / 2 = 0.1, stored in
				// both fields rounded to three places.
				double num = (FullDepth - MaxDepth) / 2.0;
				if (Height > 0.0)
				{
					num /= Height;
				}
				link.Data[19] = (link.Data[20] = Math.Round(num, 3).ToString());
			}
			else if (MaxDepth == FullDepth)
			{
				link.Data[16] = FormXsect.GetShapeName(0);
			}
			else
			{
				link.Data[16] = FormXsect.GetShapeName(2);
			}
			return;
		}
	}
}
