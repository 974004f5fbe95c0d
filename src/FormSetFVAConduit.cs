using System;
using System.Drawing;
using System.Windows.Forms;
using TatukGIS.NDK;

namespace PCSWMM.Dialogs
{
    // Form of the program's own, written from its caller (the flood analysis options): links each
    // point of an FVA layer to the nearest conduit within a distance, writing its name into "Conduit".
    internal class FormSetFVAConduit : Form
    {
        private readonly FormMain formMain;

        private readonly TGIS_LayerVector layer;

        private readonly NumericUpDown numTolerance;

        internal FormSetFVAConduit(FormMain formMain, TGIS_LayerVector layer)
        {
            this.formMain = formMain;
            this.layer = layer;
            Text = layer.Name;
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(300, 80);
            numTolerance = new NumericUpDown { Location = new Point(190, 12), Width = 100, DecimalPlaces = 2, Maximum = 100000, Value = 10 };
            Button btnOK = new Button { Text = Localizer2.GetLocalizedString("4"), Location = new Point(134, 46), Width = 75 };
            Button btnCancel = new Button { Text = Localizer2.GetLocalizedString("3"), DialogResult = DialogResult.Cancel, Location = new Point(215, 46), Width = 75 };
            btnOK.Click += btnOK_Click;
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            Controls.AddRange(new Control[]
            {
                new Label { Text = "Closest conduit within", Location = new Point(8, 15), AutoSize = true },
                numTolerance, btnOK, btnCancel
            });
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The snap works on the manager's FVA layer, so this form's layer stands in for it
            // while the snap runs.
            TransectManager2 manager = formMain.GetTransectManager();
            string fvaLayerName = manager.FvaLayerName;
            manager.FvaLayerName = layer.Name;
            try
            {
                manager.SnapPointsToLayer((double)numTolerance.Value);
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
                return;
            }
            finally
            {
                manager.FvaLayerName = fvaLayerName;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
