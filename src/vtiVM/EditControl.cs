/*
 * Declares, inside this partial user control, a nested enum of edit operations numbered
 * consecutively from 0 to 10.
 */
#region 

using System.Windows.Forms;

#endregion



    /// <summary>
    /// The Edit Control.
    /// </summary>
    public partial class EditControl : UserControl 
    {

        /// <summary>
        /// Being internal, the enum can be named only by code in the same assembly.
        /// </summary>
        internal enum EditType
        {
            Duplicate = 0,
            Timestep = 1,
            Add = 2,
            Subtract = 3,
            Multiply = 4,
            Divide = 5,
            MaxMin = 6,
            Split = 7,
            Stitch = 8,
            Crop = 9,
            Convert=10
        }
    }
