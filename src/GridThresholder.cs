/*
 * Turns a grid into a 0/1 grid. Each cell that has data becomes 1 when its value is at or above
 * the threshold and 0 otherwise; for example, with threshold 5, a value of 5 gives 1 and 4.9 gives
 * 0. No-data cells are skipped, so they keep whatever the new grid, built from the source with
 * -99999, holds.
 */
using System.Drawing.Imaging;
using TatukGIS.NDK;

internal class GridThresholder
{
    internal FloatGrid Threshold(FloatGrid source, float threshold)
    {
        int columns = source.Columns();
        int rows = source.Rows();
        FloatGrid result = new FloatGrid(source, -99999f);
        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < columns; j++)
            {
                if (!source.IsNoData(j, i))
                {
                    if (source.GetValue(j, i) >= threshold)
                    {
                        result.SetValue(j, i, 1f);
                    }
                    else
                    {
                        result.SetValue(j, i, 0f);
                    }
                }
            }
        }
        return result;
    }
}
