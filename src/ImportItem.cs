/*
 * Holds parsed import records. ImportItem carries an ID, key and name. StructItem adds a
 * structure's elevations, center point and list of inverts, and turns them into a project node on
 * request.
 */
using System;
using System.Collections.Generic;
using PCSWMM;
using TatukGIS.NDK;

internal class ImportItem : IEntity, IIdentified
{
    private string id;

    private string key;

    private string name;

    public string ID
    {
        get => id;
        set => id = value;
    }

    public string GetKey()
    {
        return key;
    }

    public void SetKey(string value)
    {
        key = value;
    }

    public string GetName()
    {
        return name;
    }

    public void SetName(string value)
    {
        name = value;
    }

    public override string ToString()
    {
        return ID;
    }

    /// <summary>
    /// Returns ID unchanged unless AppHelpers finds separator characters in it; in that case those
    /// characters are replaced with underscores.
    /// </summary>
    internal string GetSafeId()
    {
        string safeId = ID;
        if (AppHelpers.ContainsSeparatorChars(safeId))
        {
            safeId = AppHelpers.ReplaceSeparatorsWithUnderscore(safeId);
        }
        return safeId;
    }

    public virtual void ApplyShape(TGIS_Shape shape)
    {
    }

    /// <summary>
    /// The base version yields no project object, so callers that type-test the result skip items
    /// that don't override it.
    /// </summary>
    public virtual TObject FindObject(TProject project)
    {
        return null;
    }
}
internal class StructItem : ImportItem
{
	internal double sumpElevation;

	internal double rimElevation;

	internal double centerX;

	internal double centerY;

	internal bool isInletOrOutlet;

	internal List<InvertEntry> inverts;

	internal StructItem()
	{
		isInletOrOutlet = false;
		inverts = new List<InvertEntry>();
	}

	/// <summary>
	/// isInletOrOutlet picks the node type. Defaults are applied first, then overwritten. Data[8]
	/// is set only for ordinary structures, as rim minus sump floored at zero: rim 105.5 and sump
	/// 100 give "5.5".
	/// </summary>
	public override TObject FindObject(TProject project)
	{
		TNode tNode = ((!isInletOrOutlet) ? new TNode(4) : new TNode(5));
		project.ApplyNodeDefaults(tNode);
		tNode.ID = GetSafeId();
		tNode.X = centerX;
		tNode.Y = centerY;
		tNode.Data[3] = GetKey();
		tNode.Data[7] = sumpElevation.ToString();
		if (!isInletOrOutlet)
		{
			tNode.Data[8] = Math.Max(0.0, rimElevation - sumpElevation).ToString();
		}
		return tNode;
	}

	/// <summary>
	/// Linear scan with case-sensitive equality; the first matching Label wins.
	/// </summary>
	internal bool TryGetInvert(string pipeId, out InvertEntry invert)
	{
		for (int i = 0; i < inverts.Count; i++)
		{
			if (inverts[i].Label == pipeId)
			{
				invert = inverts[i];
				return true;
			}
		}

		invert = null;
		return false;
	}
}
