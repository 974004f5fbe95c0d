/*
 * Paints a button's background and border only while it is hovered or pressed, so the button shows
 * no background or border in any other state. The state is read by reflection from the private
 * m_State field of the button info.
 */
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

internal class ActiveStateButtonRenderer : NButtonRenderer
{
   private ButtonBase ownerButton;

   public ActiveStateButtonRenderer(ButtonBase owner) : base(owner)
   {
      this.ownerButton = owner;
   }

   public override void DrawBackground(Graphics graphics, NButtonBaseInfo info)
   {
      if (this.IsActiveState(info))
      {
         base.DrawBackground(graphics, info);
      }
   }

   public override void DrawBorder(Graphics graphics, NButtonBaseInfo info)
   {
      if (this.IsActiveState(info))
      {
         base.DrawBorder(graphics, info);
      }
   }

   private bool IsActiveState(NButtonBaseInfo info)
   {
      // If the field is missing or does not hold an InteractiveState, the method returns false, so
      // neither the background nor the border is drawn.
      object obj = AppHelpers.GetPrivateFieldValue(info, "m_State", typeof(NButtonBaseInfo));
      if (obj is InteractiveState)
      {
         InteractiveState interactiveState = (InteractiveState)obj;
         if (interactiveState == InteractiveState.Pressed || interactiveState == InteractiveState.Hover)
         {
            return true;
         }
      }
      return false;
   }
}
