/*
 * Extends a button with a highlight flag that repaints when set, a switch between an active-state
 * renderer and the default theme renderer, and a reflective read of a button-info object's private
 * state.
 */
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;


public class HighlightableButton : NButton
{
    #region Private Fields and Methods

    private bool highlighted;

    [SpecialName]
    internal bool IsHighlighted()
    {
        return this.highlighted;
    }

    [SpecialName]
    internal void SetHighlighted(bool value)
    {
        this.highlighted = value;
        // Invalidating forces a repaint so the renderer can show the new flag.
        base.Invalidate();
    }

    [SpecialName]
    public bool UsesAltRenderer()
    {
        return base.Renderer is ActiveStateButtonRenderer;
    }

    [SpecialName]
    public void SetUseAltRenderer(bool value)
    {
        // Each call builds a fresh renderer, even when the kind already in use does not change.
        if (value)
        {
            base.Renderer = new ActiveStateButtonRenderer(this);
        }
        else
        {
            base.Renderer = new ButtonThemeRenderer(this);
        }
    }

    protected override NButtonRenderer CreateRendererCore()
    {
        return new ButtonThemeRenderer(this);
    }

    #endregion

    #region Internal Methods

    internal InteractiveState ReadButtonState(NButtonBaseInfo buttonInfo)
    {
        InteractiveState result = 0;
        // Any failure of the reflective read is swallowed, and the method returns state 0.
        try
        {
            result = (InteractiveState)AppHelpers.GetPrivateFieldValue(buttonInfo, "m_State", (typeof(NButtonBaseInfo)));
        }
        catch
        {
        }
        return result;
    }

    #endregion
}
