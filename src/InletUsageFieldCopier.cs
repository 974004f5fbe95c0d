/*
 * Copies inlet-usage values between links during a layer sync, on top of the base task's field
 * copying. CheckTreeNode turns each checked field node whose name is in the link layer's
 * InletUsageIndex into a slot number kept in inletIndexes. CheckVersion empties that list with a
 * warning when the version number is below 52002. CopyObjectData then copies just those slots, or
 * the whole inlet when one side has none. The inlet handling is active only when the main form
 * reports inlet support and the layer index is 5.
 */
using PCSWMM;
using PCSWMM.Properties;
using System.Collections.Generic;

internal class InletUsageFieldCopier : ProjectLayerSyncTask
{
	private LinkLayer2 linkLayer;

	private bool copyInlets;

	private List<int> inletIndexes;

	internal InletUsageFieldCopier(int layerIndex)
		: base(layerIndex, AppConstants.ToolbarLabels()[layerIndex])
	{
		SetLayerIndex(layerIndex);
		linkLayer = (LinkLayer2)GetLayer();
		// Every override tests this flag, so when it is false each one falls straight through to
		// the base behaviour.
		copyInlets = AppContext.MainForm.HasInletSupport() && layerIndex == 5;
		inletIndexes = new List<int>();
	}

	internal override bool IsFieldImportable(PCSWMM.LyrProp.TField field)
	{
		// Inlet fields are refused for import while the main form is not showing them.
		if (copyInlets && !AppContext.MainForm.ShowInletFields() && FormInletUsage.IsInletProperty(field.Name))
		{
			return false;
		}
		return base.IsFieldImportable(field);
	}

	internal override bool CheckTreeNode(Nevron.UI.WinForm.Controls.NTreeNode node)
	{
		if (copyInlets && node != null)
		{
			PCSWMM.LyrProp.TField field = ((Nevron.UI.WinForm.Controls.NLightUIObject)node).Tag as PCSWMM.LyrProp.TField;
			if (field != null && linkLayer.InletUsageIndex.ContainsKey(field.Name))
			{
				// The value is a slot in TInletUsage.Data, and it is not de-duplicated.
				int item = linkLayer.InletUsageIndex[field.Name];
				inletIndexes.Add(item);
				return true;
			}
		}
		return base.CheckTreeNode(node);
	}

	internal override bool CheckVersion(SwmmVersions.SwmmVersion version)
	{
		if (copyInlets && inletIndexes.Count > 0 && SwmmVersions.GetVersionNumber(version) < 52002.0)
		{
			SetWarning(string.Format(Localizer2.GetLocalizedString("10845"), Localizer2.GetLocalizedString("10847"), SwmmVersions.GetVersionText(version)));
			// An empty list turns off inlet copying in CopyObjectData for the rest of this
			// instance's use.
			inletIndexes.Clear();
			return true;
		}
		return base.CheckVersion(version);
	}

	protected override void CopyObjectData(TObject source, TObject target)
	{
		if (copyInlets && inletIndexes.Count > 0)
		{
			TLink sourceLink = source as TLink;
			if (sourceLink != null)
			{
				TLink targetLink = target as TLink;
				if (targetLink != null)
				{
					// A source without an inlet clears the target's, and a target without one gets
					// a full copy of the source's. Only when both exist are the selected slots
					// copied one by one.
					if (sourceLink.Inlet == null)
					{
						targetLink.Inlet = null;
					}
					else if (targetLink.Inlet == null)
					{
						targetLink.Inlet = (TInletUsage)sourceLink.Inlet.Copy();
					}
					else
					{
						for (int i = 0; i < inletIndexes.Count; i++)
						{
							int index = inletIndexes[i];
							targetLink.Inlet.Data[index] = sourceLink.Inlet.Data[index];
						}
					}
				}
			}
		}
		// The base copy runs after the inlet step whether or not both objects were links.
		base.CopyObjectData(source, target);
	}
}
