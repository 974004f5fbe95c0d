/// <summary>
/// A tree node that paints a colored dot at the right end of its row to show its DragState, and
/// works out that state by merging per-key state maps. ClearState resets it to Value0, the state
/// from which ResolveStateFromLayers starts its merge.
/// </summary>
internal class LegendTreeNode : Nevron.UI.WinForm.Controls.NTreeNode
{
    private DragState state;

    private bool isActive;

    internal DragState GetState() => state;

    private void SetState(DragState value)
    {
        state = value;
    }

    internal bool GetIsActive() => isActive;

    internal void SetIsActive(bool value)
    {
        isActive = value;
    }

    public override void PaintBackground(Nevron.UI.WinForm.Controls.NLightUIPaintContext context)
    {
        base.PaintBackground(context);
        PaintStateIndicator(context);
    }

    internal void ResolveState(DragState newState)
    {
        // Value1, Value3 and Value4 all collapse to Value4; any other value leaves the state as it
        // is.
        if (newState == DragState.Value1 || newState == DragState.Value3)
        {
            SetState(DragState.Value4);
        }

        if (newState == DragState.Value4)
        {
            SetState(DragState.Value4);
        }
    }

    internal bool TryActivate(DragState newState)
    {
        bool result = false;
        // Only Value1 and Value3 count as accepted and set Value4. All other values return false
        // and leave the state alone.
        switch (newState)
        {
            case DragState.Value1:
                result = true;
                SetState(DragState.Value4);
                break;
            case DragState.Value3:
                result = true;
                SetState(DragState.Value4);
                break;
            case DragState.Value0:
            case DragState.Value4:
                break;
        }

        return result;
    }

    internal void ResolveStateFromLayers(string key, System.Collections.Generic.Dictionary<string, DragState>[] stateMaps)
    {
        // Starting from Value0, the first map that holds the key with Value1 or Value3 moves the
        // node to Value4. Maps without the key are skipped.
        if (GetState() == DragState.Value0)
        {
            foreach (System.Collections.Generic.Dictionary<string, DragState> dictionary in stateMaps)
            {
                if (dictionary != null && dictionary.ContainsKey(key))
                {
                    DragState entryState = dictionary[key];
                    if (TryActivate(entryState)) break;
                }
            }
        }
        bool flag = true;
        // From Value4, the node becomes Value1 only if every map holding the key has Value1 or
        // Value3. For example, {k: Value1} and {k: Value3} give Value1, while {k: Value1} and {k:
        // Value0} stop at Value4.
        if (GetState() == DragState.Value4)
        {
            foreach (System.Collections.Generic.Dictionary<string, DragState> dictionary2 in stateMaps)
            {
                if (dictionary2 != null && dictionary2.ContainsKey(key))
                {
                    DragState entryState = dictionary2[key];
                    if (!TryActivate(entryState))
                    {
                        flag = false;
                        break;
                    }
                }
            }

            if (flag)
            {
                SetState(DragState.Value1);
                return;
            }

            SetState(DragState.Value4);
        }
    }

    internal void ClearState()
    {
        SetState(DragState.Value0);
    }

    private void PaintStateIndicator(Nevron.UI.WinForm.Controls.NLightUIPaintContext context)
    {
        bool flag = false;
        System.Drawing.Color color = System.Drawing.Color.Empty;
        if (GetState() == DragState.Value0)
        {
            return;
        }

        // Value0 returned above, and any value without a case here draws nothing.
        switch (GetState())
        {
            case DragState.Value1:
                flag = true;
                color = InputLine.ChangedSpanColor;
                break;
            case DragState.Value3:
                flag = true;
                color = InputLine.RemovedColor;
                break;
            case DragState.Value4:
                flag = true;
                color = System.Drawing.Color.FromArgb(255, 215, 88);
                break;
            case DragState.Value0:
                break;
        }

        if (flag)
        {
            // The dot sits in a square as wide as the row is tall, 3 pixels in from the right edge
            // of the view, shrunk by the control gap on each side.
            System.Drawing.Rectangle rectangle = context.PaintBounds.ToRectangle();
            rectangle.Width = rectangle.Height;
            rectangle.X = context.ViewRectangle.Right - rectangle.Width - 3;
            rectangle.Inflate(-LayoutHelpers.ControlGap, -LayoutHelpers.ControlGap);
            // The smoothing mode is saved and restored so that anti-aliasing does not carry over
            // to later painting with the same Graphics.
            System.Drawing.Drawing2D.SmoothingMode smoothingMode = context.Graphics.SmoothingMode;
            context.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            System.Drawing.SolidBrush solidBrush = new System.Drawing.SolidBrush(color);
            context.Graphics.FillEllipse(solidBrush, rectangle);
            context.Graphics.SmoothingMode = smoothingMode;
            solidBrush.Dispose();
        }
    }
}
