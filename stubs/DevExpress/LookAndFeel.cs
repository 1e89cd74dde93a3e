// Stand-in for DevExpress built on WinForms: DevExpress.LookAndFeel style names (WinForms draws its own look).
namespace DevExpress.LookAndFeel
{
    public enum LookAndFeelStyle { Flat, UltraFlat, Style3D, Office2003, Skin }
}
