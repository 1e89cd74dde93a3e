using BralaNex.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.ViewInfo;
using BralaNex.Model;

namespace BralaNex;

public static class StyleExtensionMethods
{
    /// <summary>
    /// Font and colour values shared by the styling methods below; the hover colours are the ones a
    /// button takes while the pointer is over it.
    /// </summary>
    public static readonly string DefaultFontName = BralaNex.Properties.Resources.Arial;
    /// <summary>
    /// The normal and hover background colours differ while both foregrounds are white, so hover
    /// shows only as a darker background.
    /// </summary>
    public static readonly Color ButtonBackColor = Color.FromArgb(0, 163, 224);
    public static readonly Color ButtonForeColor = Color.FromArgb(255, 255, 255);
    public static readonly Color ButtonBackHoverColor = Color.FromArgb(0, 30, 100);
    public static readonly Color ButtonForeHoverColor = Color.FromArgb(255, 255, 255);

    public static void ApplyFormStyling(this Control control)
    {
    }

    /// <summary>
    /// Defaults to TabScheme.AcrossFirst when no scheme is passed.
    /// </summary>
    public static void SetTabOrder(this Control control, TabScheme tabScheme = TabScheme.AcrossFirst)
    {
    }

    public static void ApplyFormattingRecursives(this Control parent)
    {
    }

    public static void ApplyVentsimStyle(this LayoutControl layoutControl)
    {
    }

    public static void ApplyVentsimStyle(this BaseControl baseControl)
    {
    }

    public static void ApplyVentsimNoteStyle(this LayoutControlItem layoutControlItem)
    {
    }

    public static void ApplyVentsimStyle(this XtraScrollableControl panelControl)
    {
    }

    public static void ApplyVentsimStyle(this SimpleButton button)
    {
    }

    /// <summary>
    /// Hover handlers for styled buttons; their bodies are empty, so entering or leaving a button
    /// changes nothing.
    /// </summary>
    private static void Button_MouseEnter(object sender, EventArgs e)
    {
    }

    private static void Button_MouseLeave(object sender, EventArgs e)
    {
    }
}
