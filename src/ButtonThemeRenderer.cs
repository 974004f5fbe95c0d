/*
 * Renders NButton, NCheckBox and NRadioButton controls with Windows theme parts, palette gradients
 * and TextRenderer text. The owner's concrete type, fixed in the constructor, picks which field is
 * set, and each override dispatches on that field, falling back to the base renderer when it is
 * null. GetTextBounds is the shared layout step: DrawText, DrawImage and the disabled painting all
 * measure from it, so changes there move text and image together. Theme handles are opened once
 * per window class and kept in a static cache shared by all instances. The mutable StringFormat,
 * brush and pen are reused across calls, so each method sets the properties it needs before
 * drawing.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Nevron.Interop.Win32;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;

internal class ButtonThemeRenderer : NButtonRenderer
{
   private HighlightableButton highlightButton;

   private NButton button;

   private NCheckBox checkBox;

   private NRadioButton radioButton;

   /// <summary>
   /// Maps a WindowClass to the theme handle returned for it, including a zero handle when opening
   /// fails.
   /// </summary>
   private static System.Collections.Hashtable themeHandles;

   static ButtonThemeRenderer()
   {
      ButtonThemeRenderer.themeHandles = new System.Collections.Hashtable();
   }

   /// <summary>
   /// At most one of button, checkBox and radioButton is set. highlightButton is set only when the
   /// owner is a HighlightableButton.
   /// </summary>
   public ButtonThemeRenderer(ButtonBase owner) : base(owner)
   {
      if (owner is NButton)
      {
         this.button = (NButton)owner;
      }
      else if (owner is NCheckBox)
      {
         this.checkBox = (NCheckBox)owner;
      }
      else if (owner is NRadioButton)
      {
         this.radioButton = (NRadioButton)owner;
      }
      if (this.button != null && this.button is HighlightableButton)
      {
         this.highlightButton = (HighlightableButton)this.button;
      }
   }

   public override void DrawBorder(Graphics graphics, NButtonBaseInfo info)
   {
      // A flat highlightable button in its Normal state draws no border at all.
      if (this.highlightButton != null && this.highlightButton.Border.Style == BorderStyle3D.Flat && this.highlightButton.ReadButtonState(info) == InteractiveState.Normal)
      {
         return;
      }
      base.DrawBorder(graphics, info);
   }

   public override void DrawBackground(Graphics graphics, NButtonBaseInfo info)
   {
      // Any exception thrown while drawing the background is swallowed, so painting continues with
      // the other layers.
      try
      {
         if (this.highlightButton != null)
         {
            // A transparent highlightable button draws nothing in the Normal state, leaving the
            // parent's pixels visible.
            if (this.highlightButton.TransparentBackground && this.highlightButton.ReadButtonState(info) == InteractiveState.Normal)
            {
               return;
            }
            if (this.highlightButton.IsHighlighted())
            {
               this.FillHighlightBackground(graphics, info);
               return;
            }
         }
         base.DrawBackground(graphics, info);
      }
      catch
      {
      }
   }

   /// <summary>
   /// Fills the parent's client rectangle with a 90-degree palette gradient. Hover swaps the two
   /// colors, so the gradient runs dark to light instead of light to dark.
   /// </summary>
   private void FillHighlightBackground(Graphics graphics, NButtonBaseInfo info)
   {
      Color startColor;
      Color endColor;
      Rectangle clientRectangle = base.Parent.ClientRectangle;
      if (this.highlightButton.ReadButtonState(info) == InteractiveState.Hover)
      {
         endColor = NUIManager.Palette.HighlightLight;
         startColor = NUIManager.Palette.HighlightDark;
      }
      else
      {
         startColor = NUIManager.Palette.HighlightLight;
         endColor = NUIManager.Palette.HighlightDark;
      }
      NUIRenderer.Fill(graphics, clientRectangle, 90f, startColor, endColor, base.Palette.BlendStyle, RoundingStyle.None);
   }

   public static void DrawThemeBackground(IntPtr theme, Graphics graphics, int partId, int stateId, Rectangle bounds)
   {
      NHdcWrapper nHdcWrapper = new NHdcWrapper(graphics, true);
      IntPtr hdc = nHdcWrapper.GetHdc();
      // Converts to a Win32 RECT whose right and bottom edges are exclusive: bounds (10, 5, 20, 8)
      // gives left 10, top 5, right 30, bottom 13.
      NWin32.RECT rECT = new NWin32.RECT
      {
         left = bounds.Left,
         top = bounds.Top,
         bottom = bounds.Top + bounds.Height,
         right = bounds.Left + bounds.Width
      };
      NativeMethods.DrawThemeBackground(theme, hdc, partId, stateId, ref rECT, IntPtr.Zero);
      // Releases the device context taken from the Graphics, which must happen before GDI+ drawing
      // resumes on it.
      nHdcWrapper.Dispose();
   }

   public static void DrawThemeBackgroundForClass(WindowClass windowClass, Graphics graphics, int partId, int stateId, Rectangle bounds)
   {
      IntPtr theme = ButtonThemeRenderer.GetThemeHandle(windowClass);
      // When no theme handle is available the call draws nothing.
      if (theme != IntPtr.Zero)
      {
         ButtonThemeRenderer.DrawThemeBackground(theme, graphics, partId, stateId, bounds);
      }
   }

   public static IntPtr GetThemeHandle(WindowClass windowClass)
   {
      // The first request for a class opens theme data with no window handle, using the enum's
      // name as the class list. Later requests reuse the cached handle, and a zero result is
      // cached too, so it is not retried.
      if (ButtonThemeRenderer.themeHandles.ContainsKey(windowClass))
      {
         return (IntPtr)ButtonThemeRenderer.themeHandles[windowClass];
      }
      IntPtr intPtr = NativeMethods.OpenThemeData(IntPtr.Zero, windowClass.ToString());
      ButtonThemeRenderer.themeHandles.Add(windowClass, intPtr);
      return intPtr;
   }

   public override void DrawButtonDisabled(Graphics graphics, NButtonBaseInfo info)
   {
      // Only NButton owners get the custom disabled look. Check boxes and radio buttons use the
      // base renderer.
      if (this.button == null)
      {
         base.DrawButtonDisabled(graphics, info);
         return;
      }
      NColorInfo nColorInfo = new NColorInfo(this.m_Palette.Control);
      Color backColor = nColorInfo.GetGrayed(-30);
      nColorInfo = new NColorInfo(this.m_Palette.ControlText);
      Color textColor = nColorInfo.GetGrayed(-100);
      Rectangle clientRectangle = this.button.ClientRectangle;
      bool drawBorder = true;
      // In the default color scheme the themed part, or the raised 3D edge, already frames the
      // button, so the later DrawBorder call is skipped. Other schemes clear the area and draw the
      // border at the end.
      if (AppHelpers.IsDefaultColorScheme())
      {
         if (this.m_Palette.ThemeEnabled)
         {
            ButtonThemeRenderer.DrawThemeBackgroundForClass(WindowClass.BUTTON, graphics, 1, 4, clientRectangle);
         }
         else
         {
            graphics.Clear(backColor);
            ControlPaint.DrawBorder3D(graphics, clientRectangle, Border3DStyle.RaisedInner);
         }
         drawBorder = false;
      }
      else
      {
         graphics.Clear(backColor);
      }
      Image image = this.GetButtonImage();
      if (image != null)
      {
         // The image rectangle comes from the info's non-public GetImageRect method through
         // reflection. The image is drawn with the same flag that DrawImage sets from !Enabled.
         Rectangle imageRect = (Rectangle)AppHelpers.InvokeNonPublicMethod(info.GetType(), info, "GetImageRect", new object[0], false, null);
         NUIRenderer.DrawImage(graphics, image, imageRect, true, false);
      }
      if (this.button.Text.Length > 0)
      {
         if (info.WrapText)
         {
            this.StringFormat.FormatFlags &= ~StringFormatFlags.NoWrap;
         }
         else
         {
            this.StringFormat.FormatFlags |= StringFormatFlags.NoWrap;
         }
         Rectangle bounds = this.GetTextBounds(this.button, info, this.button.State, image);
         this.m_Brush.Color = textColor;
         TextFormatFlags flags = ButtonThemeRenderer.ToTextFormatFlags(this.StringFormat);
         TextRenderer.DrawText(graphics, this.button.Text, this.button.Font, bounds, this.m_Brush.Color, flags);
      }
      if (drawBorder)
      {
         this.DrawBorder(graphics, info);
      }
   }

   /// <summary>
   /// Button.Image takes precedence over ImageList. An ImageIndex outside 0..Count-1 yields null.
   /// </summary>
   internal Image GetButtonImage()
   {
      if (this.button.Image != null)
      {
         return this.button.Image;
      }
      ImageList imageList = this.button.ImageList;
      if (imageList != null)
      {
         int imageIndex = this.button.ImageIndex;
         if (imageIndex >= 0 && imageIndex <= imageList.Images.Count - 1)
         {
            return imageList.Images[imageIndex];
         }
      }
      return null;
   }

   public override void DrawImage(Graphics graphics, NButtonBaseInfo info)
   {
      if (this.button != null && this.button.Image != null)
      {
         Image image = this.button.Image;
         // GetTextBounds already moves the text right for ImageBeforeText, so the image is placed
         // 3 pixels left of where the text starts.
         Rectangle imageRect = this.GetTextBounds(this.button, this.button.ButtonProperties, this.button.State, this.button.Image);
         int imageX = imageRect.X - 3 - image.Width;
         // minX is the smaller of 3 and the centered position. A 100-pixel button with a 16-pixel
         // image gives 42, capped to 3. A 20-pixel button gives 2.
         int minX = (this.button.Width - image.Width) / 2;
         if (minX > 3)
         {
            minX = 3;
         }
         // For example, text starting at X 10 gives 10 - 3 - 16 = -9, which is raised to minX.
         if (imageX < minX)
         {
            imageX = minX;
         }
         imageRect = new Rectangle(imageX, imageRect.Y, image.Width, imageRect.Height);
         imageRect = this.CenterImageRect(imageRect);
         NUIRenderer.DrawImage(graphics, image, imageRect, !this.button.Enabled, false);
         return;
      }
      base.DrawImage(graphics, info);
   }

   /// <summary>
   /// Centers ButtonProperties.ImageSize inside the area. For area (21, 4, 16, 30) and size 16x16
   /// the result is (21, 11, 16, 16). An image size larger than the area gives negative offsets, so
   /// the image spills out on both sides.
   /// </summary>
   private Rectangle CenterImageRect(Rectangle area)
   {
      if (this.button == null)
      {
         return area;
      }
      Size imageSize = this.button.ButtonProperties.ImageSize;
      int x = (area.Width - imageSize.Width) / 2;
      int y = (area.Height - imageSize.Height) / 2;
      Rectangle result = new Rectangle(x, y, imageSize.Width, imageSize.Height);
      result.Offset(area.X, area.Y);
      return result;
   }

   public override void DrawText(Graphics graphics, NButtonBaseInfo info)
   {
      if (this.button != null)
      {
         this.DrawButtonText(graphics, info, this.button, this.button.State, this.button.Image);
         return;
      }
      if (this.checkBox != null)
      {
         this.DrawButtonText(graphics, info, this.checkBox, this.checkBox.State, this.checkBox.Image);
         return;
      }
      if (this.radioButton != null)
      {
         this.DrawButtonText(graphics, info, this.radioButton, this.radioButton.State, this.radioButton.Image);
         return;
      }
      base.DrawText(graphics, info);
   }

   /// <summary>
   /// Empty or null text draws nothing. The NoWrap flag is set on the shared StringFormat according
   /// to info.WrapText before the text is drawn.
   /// </summary>
   private void DrawButtonText(Graphics graphics, NButtonBaseInfo info, Control control, InteractiveState state, Image image)
   {
      if (!string.IsNullOrEmpty(control.Text))
      {
         if (info.WrapText)
         {
            this.StringFormat.FormatFlags &= ~StringFormatFlags.NoWrap;
         }
         else
         {
            this.StringFormat.FormatFlags |= StringFormatFlags.NoWrap;
         }
         bool defaultScheme = AppHelpers.IsDefaultColorScheme();
         switch (state)
         {
            // Hovered and pressed text uses HighlightText only in non-default schemes, matching
            // the highlight gradient drawn behind it there.
            case InteractiveState.Hover:
            case InteractiveState.Pressed:
               this.m_Brush.Color = (defaultScheme ? this.m_Palette.ControlText : this.m_Palette.HighlightText);
               break;
            default:
               this.m_Brush.Color = this.m_Palette.ControlText;
               break;
         }
         // A disabled owner overrides any state color with a grayscale version of ControlText.
         if (!this.Parent.Enabled)
         {
            this.m_Brush.Color = NColorHelper.ToGrayScale(this.m_Palette.ControlText);
         }
         Rectangle bounds = this.GetTextBounds(control, info, state, image);
         TextFormatFlags flags = ButtonThemeRenderer.ToTextFormatFlags(this.StringFormat);
         TextRenderer.DrawText(graphics, control.Text, control.Font, bounds, this.m_Brush.Color, flags);
      }
   }

   /// <summary>
   /// Starts from the client rectangle and adjusts it step by step. A pressed button in the default
   /// scheme shifts its text by one pixel, but only when focus rectangles are shown.
   /// </summary>
   private Rectangle GetTextBounds(Control control, NButtonBaseInfo info, InteractiveState state, Image image)
   {
      bool pressedOffset = false;
      if (state == InteractiveState.Pressed && AppHelpers.IsDefaultColorScheme())
      {
         pressedOffset = true;
      }
      Rectangle clientRectangle = control.ClientRectangle;
      if (control is NButton)
      {
         // Buttons are shrunk by the border offset, and the top is then capped at the smaller of 5
         // and Height - Font.Height. For a 23-pixel button with a 15-pixel font, maxTop is 8,
         // capped to 5, so a border offset of 6 puts Y at 5.
         if (info.BorderOffset > 0)
         {
            clientRectangle.Inflate(-info.BorderOffset, -info.BorderOffset);
            int maxTop = control.Height - control.Font.Height;
            if (maxTop > 5)
            {
               maxTop = 5;
            }
            if (clientRectangle.Y > maxTop)
            {
               clientRectangle.Y = maxTop;
            }
         }
         if (image != null && this.button != null && this.button.TextImageRelation == TextImageRelation.ImageBeforeText)
         {
            int offset = info.ImageSize.Width + 3;
            clientRectangle.X += offset;
            clientRectangle.Width -= offset;
            // For centered text the rectangle is narrowed to the measured text width. With a width
            // of 80 and text 40 wide, 20 pixels come off each side. A rectangle starting more than
            // image width + 10 pixels in is nudged 3 pixels left, back toward the image.
            if (this.StringFormat.Alignment == StringAlignment.Center)
            {
               offset = AppHelpers.MeasureTextWidth(control.Text, control.Font);
               offset = (clientRectangle.Width - offset) / 2;
               if (offset > 0)
               {
                  clientRectangle.Inflate(-offset, 0);
                  if (clientRectangle.X > image.Width + 10)
                  {
                     clientRectangle.X -= 3;
                  }
               }
            }
         }
      }
      else if (this.checkBox == null || this.checkBox.Appearance != Appearance.Button)
      {
         int imageWidth = info.ImageSize.Width;
         clientRectangle.X += imageWidth;
         clientRectangle.Width -= imageWidth;
      }
      if (pressedOffset && info.ShowFocusRect)
      {
         clientRectangle.Offset(1, 1);
      }
      // When the rectangle is no taller than the font, it is grown by one pixel at the top and the
      // bottom. Y is then clamped at 0, so it never goes above the client area.
      if (clientRectangle.Height <= control.Font.Height)
      {
         clientRectangle.Inflate(0, 1);
      }
      if (clientRectangle.Y < 0)
      {
         clientRectangle.Y = 0;
      }
      return clientRectangle;
   }

   /// <summary>
   /// Only alignment is translated: Near maps to Default, which TextRenderer treats as left and
   /// top.
   /// </summary>
   internal static TextFormatFlags ToTextFormatFlags(StringFormat stringFormat)
   {
      return TextFormatFlags.Default | ButtonThemeRenderer.ToHorizontalFlags(stringFormat.Alignment) | ButtonThemeRenderer.ToVerticalFlags(stringFormat.LineAlignment);
   }

   private static TextFormatFlags ToHorizontalFlags(StringAlignment alignment)
   {
      if (alignment == StringAlignment.Far)
      {
         return TextFormatFlags.Right;
      }
      if (alignment == StringAlignment.Center)
      {
         return TextFormatFlags.HorizontalCenter;
      }
      return TextFormatFlags.Default;
   }

   private static TextFormatFlags ToVerticalFlags(StringAlignment alignment)
   {
      if (alignment == StringAlignment.Far)
      {
         return TextFormatFlags.Bottom;
      }
      if (alignment == StringAlignment.Center)
      {
         return TextFormatFlags.VerticalCenter;
      }
      return TextFormatFlags.Default;
   }

   /// <summary>
   /// Check boxes and radio buttons get the focus rectangle around their text only. Buttons get one
   /// inset from the client edge by at least 2 pixels, or more after horizontal DPI scaling.
   /// Text-only button requests fall through to the base renderer.
   /// </summary>
   public override void DrawFocusRect(Graphics graphics, NButtonBaseInfo info, bool textOnly)
   {
      if (this.checkBox != null)
      {
         Rectangle bounds = this.GetFocusTextBounds(this.checkBox);
         this.DrawFocusRectangle(graphics, bounds);
         return;
      }
      if (this.radioButton != null)
      {
         Rectangle bounds = this.GetFocusTextBounds(this.radioButton);
         this.DrawFocusRectangle(graphics, bounds);
         return;
      }
      if (this.button != null && !textOnly)
      {
         Rectangle bounds = new Rectangle(0, 0, this.button.Width - 1, this.button.Height - 1);
         int inset = Math.Max(2, AppHelpers.ScaleHorizontal(2));
         bounds.Inflate(-inset, -inset);
         this.DrawFocusRectangle(graphics, bounds);
         return;
      }
      base.DrawFocusRect(graphics, info, textOnly);
   }

   /// <summary>
   /// Empty text returns Rectangle.Empty, which DrawFocusRectangle then skips.
   /// </summary>
   private Rectangle GetFocusTextBounds(ButtonBase owner)
   {
      if (string.IsNullOrEmpty(owner.Text))
      {
         return Rectangle.Empty;
      }
      Size size = TextRenderer.MeasureText(owner.Text, owner.Font);
      int centeredY = (owner.ClientSize.Height - size.Height) / 2;
      int y;
      if (this.StringFormat.LineAlignment == StringAlignment.Near)
      {
         y = 2;
      }
      else if (this.StringFormat.LineAlignment == StringAlignment.Far)
      {
         y = owner.ClientSize.Height - 2 - size.Height;
      }
      else
      {
         y = centeredY;
      }
      // Y is never allowed below the centered position. For a height of 20 and text 14 high, Far
      // gives 4 and centered gives 3, so 3 is used.
      if (y > centeredY)
      {
         y = centeredY;
      }
      int x;
      if (owner is NCheckBox)
      {
         NCheckBox box = (NCheckBox)owner;
         // The text starts after the glyph, at least 17 pixels in.
         x = Math.Max(17, box.ButtonProperties.ImageSize.Width);
      }
      else if (owner is NRadioButton)
      {
         NRadioButton radio = (NRadioButton)owner;
         x = Math.Max(17, radio.ButtonProperties.ImageSize.Width);
      }
      else
      {
         x = 16;
      }
      Rectangle result = new Rectangle(x, y, size.Width, size.Height);
      // The rectangle is clipped to stay one pixel inside the client area on the bottom and the
      // right.
      if (result.Bottom > owner.ClientSize.Height - 1)
      {
         result.Height = owner.ClientSize.Height - result.Y - 1;
      }
      if (result.Right > owner.ClientSize.Width - 1)
      {
         result.Width = owner.ClientSize.Width - result.X - 1;
      }
      return result;
   }

   private void DrawFocusRectangle(Graphics graphics, Rectangle bounds)
   {
      if (bounds.Width != 0 && bounds.Height != 0)
      {
         Pen mPen = this.m_Pen;
         mPen.DashStyle = DashStyle.Dot;
         // The clip is reset so earlier clipping cannot cut off the rectangle. The shared pen's
         // dash style is restored to Solid afterwards for other callers.
         graphics.ResetClip();
         mPen.Color = this.m_Palette.ControlText;
         graphics.DrawRectangle(mPen, bounds);
         mPen.DashStyle = DashStyle.Solid;
      }
   }
}
