/*
 * Holds one grid cell's column, row and cost, plus priority and weight values that the constructor
 * sets to zero. ToString shows the coordinates, an index equal to row times 0x3d9 plus column, and
 * the cost; for example, column 5 and row 2 give 1975.
 */
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using TatukGIS.NDK;

internal struct GridCell2
{
    internal int column;
    internal int row;
    internal float cost;
    internal float priority;
    internal float weight;
    internal GridCell2(int column, int row, float cost)
    {
        this.column = column;
        this.row = row;
        this.cost = cost;
        this.priority = 0f;
        this.weight = 0f;
    }

    public override string ToString() => 
        $"({this.column},{this.row}) {((this.row * 0x3d9) + this.column)} - {this.cost}";
}
