/*
 * Applies a common look to WinForms and DevExpress controls: one font family from resources across
 * a control tree, coloured buttons that change colour while hovered, and tab order set from the
 * controls' positions. ApplyFormStyling sets the top control's font and then walks every
 * descendant, picking a style method by control type; SetTabOrder walks the tree separately.
 */
using BralaNex.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.ViewInfo;
using BralaNex.Model;

namespace BralaNex;

public static class StyleExtensionMethods
{
    public static readonly string DefaultFontName = BralaNex.Properties.Resources.Arial;
    /// <summary>
    /// Normal button colours; the hover pair below replaces them from MouseEnter until MouseLeave.
    /// </summary>
    public static readonly Color ButtonBackColor = Color.FromArgb(0, 163, 224);
    public static readonly Color ButtonForeColor = Color.FromArgb(255, 255, 255);
    public static readonly Color ButtonBackHoverColor = Color.FromArgb(0, 30, 100);
    public static readonly Color ButtonForeHoverColor = Color.FromArgb(255, 255, 255);

    /// <summary>
    /// Gives the control, and everything in it, the default font, and styles its buttons.
    /// </summary>
    public static void ApplyFormStyling(this Control control)
    {
        // Size and style are kept here, whereas the per-type methods below keep only the size, so
        // descendants they reach lose bold or italic.
        control.Font = new Font(DefaultFontName, control.Font.Size, control.Font.Style);
        control.ApplyFormattingRecursive();
    }

    /// <summary>
    /// Numbers the children's tab stops by position: row by row (AcrossFirst) or column by column
    /// (DownFirst); None leaves them as they are.
    /// </summary>
    public static void SetTabOrder(this Control control, TabScheme tabScheme = TabScheme.AcrossFirst)
    {
        if (tabScheme == TabScheme.None) return;

        var children = new List<Control>();
        foreach (Control child in control.Controls)
        {
            children.Add(child);
        }
        // For AcrossFirst the top edge decides first and the left edge breaks ties; DownFirst is
        // the reverse. With A at Left 50, Top 10 and B at Left 5, Top 10, AcrossFirst gives B
        // index 0 and A index 1; if B were at Top 40 instead, A would come first.
        children.Sort((a, b) => tabScheme == TabScheme.AcrossFirst
            ? a.Top != b.Top ? a.Top.CompareTo(b.Top) : a.Left.CompareTo(b.Left)
            : a.Left != b.Left ? a.Left.CompareTo(b.Left) : a.Top.CompareTo(b.Top));

        for (int i = 0; i < children.Count; i++)
        {
            children[i].TabIndex = i;
            // Indices restart at 0 inside each child, since each level numbers only its own
            // children.
            children[i].SetTabOrder(tabScheme);
        }
    }

    public static void ApplyFormattingRecursive(this Control parent)
    {
        foreach (Control control in parent.Controls)
        {
            switch (control)
            {
                // The button case comes before the BaseControl case because a SimpleButton is also
                // a BaseControl and the first matching case wins, so buttons get the colours and
                // hover handlers. Controls matching no case keep their font but are still walked.
                case SimpleButton button:
                    button.ApplyVentsimStyle();
                    break;
                case LayoutControl layoutControl:
                    layoutControl.ApplyVentsimStyle();
                    break;
                case XtraScrollableControl panelControl:
                    panelControl.ApplyVentsimStyle();
                    break;
                case BaseControl baseControl:
                    baseControl.ApplyVentsimStyle();
                    break;
            }
            control.ApplyFormattingRecursive();
        }
    }

    public static void ApplyVentsimStyle(this LayoutControl layoutControl)
    {
        layoutControl.Font = new Font(DefaultFontName, layoutControl.Font.Size);
    }

    public static void ApplyVentsimStyle(this BaseControl baseControl)
    {
        baseControl.Font = new Font(DefaultFontName, baseControl.Font.Size);
    }

    public static void ApplyVentsimNoteStyle(this LayoutControlItem layoutControlItem)
    {
        // An item with no control is skipped; ApplyFormattingRecursive does not reach this, since
        // layout items are not controls.
        if (layoutControlItem.Control != null)
            layoutControlItem.Control.Font = new Font(DefaultFontName, layoutControlItem.Control.Font.Size);
    }

    public static void ApplyVentsimStyle(this XtraScrollableControl panelControl)
    {
        panelControl.Font = new Font(DefaultFontName, panelControl.Font.Size);
    }

    public static void ApplyVentsimStyle(this SimpleButton button)
    {
        button.Font = new Font(DefaultFontName, button.Font.Size);
        button.UseVisualStyleBackColor = false;
        button.BackColor = ButtonBackColor;
        button.ForeColor = ButtonForeColor;
        // Detached first, so styling a button twice does not add the handlers twice.
        button.MouseEnter -= Button_MouseEnter;
        button.MouseLeave -= Button_MouseLeave;
        button.MouseEnter += Button_MouseEnter;
        button.MouseLeave += Button_MouseLeave;
    }

    /// <summary>
    /// Hover handlers for styled buttons: the hover colours while the pointer is over the button,
    /// the normal ones when it leaves.
    /// </summary>
    private static void Button_MouseEnter(object sender, EventArgs e)
    {
        // The handlers are static, so one pair serves every styled button and the sender tells
        // which button to recolour.
        if (sender is SimpleButton button)
        {
            button.BackColor = ButtonBackHoverColor;
            button.ForeColor = ButtonForeHoverColor;
        }
    }

    private static void Button_MouseLeave(object sender, EventArgs e)
    {
        if (sender is SimpleButton button)
        {
            button.BackColor = ButtonBackColor;
            button.ForeColor = ButtonForeColor;
        }
    }
}
