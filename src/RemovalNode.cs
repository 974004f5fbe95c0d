/*
 * Tree node for one pollutant's removal entry under a given process type, titled with the LID
 * uncertainty label for that pollutant.
 */
using System;
using System.Windows.Forms;

internal class RemovalNode : TreeNode
{
    private string pollutant;

    private int processType;

    internal RemovalNode(int processType, string pollutant)
    {
        this.processType = processType;
        this.pollutant = pollutant;
        this.Text = LidSection.TLID.UncertaintyLabel(pollutant);
    }

    /// <summary>
    /// Acts only on a LID of the node's type whose two removal maps both hold the pollutant with
    /// positive values. The function gets the drain removal first and the uncertain value second,
    /// and its result, rounded to 4 places, replaces the drain removal; for example, drain 0.5 and
    /// 10 with f(a, b) = a * b store 5.
    /// </summary>
    internal void ApplyRemovalFunction(LidSection.TLID lid, Func<double, double, double> function)
    {
        if (lid.ProcessType != this.processType)
        {
            return;
        }
        if (lid.UncertainRemovals.ContainsKey(this.pollutant) && lid.DrainRemovals.ContainsKey(this.pollutant))
        {
            int num;
            lid.UncertainRemovals.TryGetValue(this.pollutant, out num);
            float num2;
            lid.DrainRemovals.TryGetValue(this.pollutant, out num2);
            if (num > 0 && num2 > 0f)
            {
                double num3 = function((double)num2, (double)num);
                num3 = Math.Round(num3, 4);
                lid.DrainRemovals[this.pollutant] = (float)num3;
            }
        }
    }
}
