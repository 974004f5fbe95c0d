/*
 * Shows a grid of color swatches, one command per entry of AppHelpers.DefaultColors, whose Tag
 * holds the index into colors. The command list is the base class's private m_Commands, reached by
 * reflection. When the picker's color changes, every command is unchecked and the first swatch
 * with the same ARGB value is checked. On mouse up, the checked swatch's color is written into the
 * picker's private fields.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

internal class ColorPalettePane : NColorPaneBase
{
   private Color[] colors;

   private NCommandCollection commands;

   private NColorPicker colorPicker;

   /// <summary>
   /// DrawCommand applies this mode, so swatch rectangles are drawn without antialiasing.
   /// </summary>
   internal SmoothingMode GetSmoothingMode()
   {
      return SmoothingMode.None;
   }

   protected override int DefaultColumns
   {
      get
      {
         return 5;
      }
   }

   public ColorPalettePane(NColorPicker picker)
   {
      // The order matters: PopulateColors needs both colors and commands, and CheckPickerColor
      // needs colorPicker.
      this.colorPicker = picker;
      this.colors = AppHelpers.DefaultColors();
      this.commands = (NCommandCollection)AppHelpers.GetPrivateFieldValue(this, "m_Commands", typeof(NCommandParent));
      this.PopulateColors();
      picker.ColorChanged += this.OnPickerColorChanged;
   }

   private void OnPickerColorChanged(object sender, EventArgs e)
   {
      if (this.commands == null)
      {
         return;
      }
      // If no palette entry matches the new color, every command is left unchecked.
      for (int i = 0; i < this.commands.Count; i++)
      {
         this.commands[i].Checked = false;
      }
      this.CheckPickerColor();
   }

   /// <summary>
   /// The grid is DefaultColumns wide, with colors.Length / DefaultColumns rows. A width of 100
   /// gives 100 / 5 - 1 = 19. With 40 colors there are 8 rows, so a height of 160 gives 19.
   /// </summary>
   internal void UpdateCommandSize(int width, int height)
   {
      if (this.commands != null)
      {
         int commandWidth = width / this.DefaultColumns - 1;
         int commandHeight = height / (this.colors.Length / this.DefaultColumns) - 1;
         base.CommandSize = new Size(commandWidth, commandHeight);
      }
   }

   protected override void DrawCommand(NCommand comm, Graphics graphics)
   {
      graphics.SmoothingMode = this.GetSmoothingMode();
      Rectangle bounds = comm.VisualState.Bounds;
      Rectangle rect = bounds;
      rect.Inflate(-2, -2);
      SolidBrush solidBrush = new SolidBrush(this.GetColor(comm));
      graphics.FillRectangle(solidBrush, rect);
      // The outline is shrunk by one pixel because DrawRectangle covers one pixel beyond its width
      // and height.
      if (!comm.Checked)
      {
         rect.Width--;
         rect.Height--;
         graphics.DrawRectangle(Pens.Black, rect);
      }
      else
      {
         bounds.Width--;
         bounds.Height--;
         this.DrawCheckedEffect(graphics, bounds, comm);
      }
      solidBrush.Dispose();
   }

   protected override Color GetColor(NCommand comm)
   {
      if (this.colors != null && comm != null)
      {
         // The Tag is unboxed as an int index, so it must have been set by PopulateColors.
         int index = (int)comm.Properties.Tag;
         return this.colors[index];
      }
      return Color.Empty;
   }

   protected override GraphicsPath GetCommandPath(RectangleF bounds) {
      GraphicsPath gs = new GraphicsPath();

      // The same 2-pixel inset used when filling the swatches in DrawCommand.
      bounds.Inflate(-2.0f, -2.0f);
      gs.AddRectangle(bounds);
      gs.CloseAllFigures();

      return gs;
   }

   protected override string GetTooltip(NCommand comm)
   {
      Color color = this.GetColor(comm);
      // For a color built from components 18, 52 and 86, this gives "RGB(18, 52, 86)
      // HTML(#123456)".
      return "RGB(" + color.R + ", " + color.G + ", " + color.B + ") HTML(" + ColorTranslator.ToHtml(color) + ")";
   }

   protected override void PopulateColors()
   {
      if (this.commands != null)
      {
         this.commands.Clear();
         for (int i = 0; i < this.colors.Length; i++)
         {
            NCommand ncommand = new NCommand();
            // The Tag is set before the tooltip because GetTooltip reads the color through this
            // Tag.
            ncommand.Properties.Tag = i;
            ncommand.Properties.TooltipText = this.GetTooltip(ncommand);
            this.commands.Add(ncommand);
         }
         this.CheckPickerColor();
      }
   }

   private void CheckPickerColor()
   {
      if (this.colorPicker == null)
      {
         return;
      }
      for (int i = 0; i < this.commands.Count; i++)
      {
         NCommand ncommand = this.commands[i];
         // Colors are compared by ARGB value. Only the first match is checked, even if the palette
         // has duplicates.
         if (AppHelpers.SameArgbColor(this.colorPicker.Color, this.colors[i]))
         {
            this.SetChecked(ncommand);
            return;
         }
      }
   }

   protected override void OnMouseUp(MouseEventArgs e)
   {
      base.OnMouseUp(e);
      if (this.colorPicker != null)
      {
         // The first checked command supplies the color. The picker's private fields lI1IlIllI and
         // m_Color are both set, and then its non-public method l1lI1lllll is invoked with two
         // false arguments.
         for (int i = 0; i < this.commands.Count; i++)
         {
            if (this.commands[i].Checked)
            {
               int index = (int)this.commands[i].Properties.Tag;
               AppHelpers.SetPrivateFieldValue(this.colorPicker, "lI1IlIllI", typeof(NColorPicker), this.colors[index]);
               AppHelpers.SetPrivateFieldValue(this.colorPicker, "m_Color", typeof(NColorPicker), this.colors[index]);
               AppHelpers.InvokeNonPublicMethod(typeof(NColorPicker), this.colorPicker, "l1lI1lllll", new object[]
               {
                false,
                false
               }, false, null);
               return;
            }
         }
      }
   }
}
