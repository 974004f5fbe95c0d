/*
 * Finds the curves in project list 16 whose CurveType matches catalog keyword 6, writes them to
 * the report as one table and registers the step. Execute collects only when LeftMargin is below
 * 52002 and TopMargin is at or above it. Undo later rewrites every curve it gathered.
 */
using System.Collections.Generic;
using PCSWMM;
using TatukGIS.NDK;

internal class CurveTypeUpgrade : UpgradeStep
{
	/// <summary>
	/// Curves matched by CollectCurves, kept so that Undo rewrites these same objects.
	/// </summary>
	private List<TCurve> curves = new List<TCurve>();

	internal CurveTypeUpgrade(SwmmVersionSwitcher switcher)
		: base(switcher)
	{
	}

	internal override void Execute()
	{
		if (Project().LeftMargin() < 52002.0 && Project().TopMargin() >= 52002.0)
		{
			CollectCurves();
		}
	}

	private void CollectCurves()
	{
		List<ObjectReference> list = new List<ObjectReference>();
		foreach (TObject value in Project().Project().Lists[16].Values)
		{
			if (value is TCurve curve && AppHelpers.EqualsIgnoreCaseTrimmed(curve.CurveType, FieldCatalog.CurveTypeKeywords[6]))
			{
				list.Add(new ObjectReference(curve.ID));
				curves.Add(curve);
			}
		}

		if (list.Count > 0)
		{
			string elementHeader = FormCurve.LocalizedCurveKindNames()[2] + AppConstants.ColonSeparator() + "\r\n\t" + string.Format(Project().Header(), FormCurve.PumpTypeNames[4], Project().Title());
			Project().WriteTable(elementHeader, list);
			Project().AddItem(this);
		}
	}

	internal override void Undo()
	{
		for (int i = 0; i < curves.Count; i++)
		{
			// Each collected curve gets code 2, and its type becomes curve kind name 2 with the
			// digit 3 appended to the string.
			curves[i].CurveCode = 2;
			curves[i].CurveType = FormCurve.CurveKindNames[2] + 3;
		}
	}
}
