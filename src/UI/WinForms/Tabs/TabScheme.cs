using System.Drawing;
using System.Drawing.Drawing2D;

namespace BralaNex.UI.WinForms.Tabs
{
	/// <summary>
	/// The colours XtraTabContext paints tabs with: one fill colour, or a gradient between two when
	/// the second is not transparent.
	/// </summary>
	internal class TabScheme
	{
		public enum SchemeNames
		{
			GlobalAdvanced,
			EsBalancing,
			VltScheduling,
			VltStopping,
			Blasting,
			DetailSchedule,
			WastePassesVenting,
			SectionalCollector,
			ResonaVentSimple
		}

		public TabScheme(SchemeNames schemeName, Color fillColor0, Color fillColor1)
		{
			SchemeName = schemeName;
			FillColor0 = fillColor0;
			FillColor1 = fillColor1;
			FillColors = fillColor1 == Color.Transparent ? 1 : 2;
		}

		public SchemeNames SchemeName { get; }

		public string Name => NameOf(SchemeName);

		public int FillColors { get; }

		public Color FillColor0 { get; }

		public Color FillColor1 { get; }

		public Color TextColor { get; } = SystemColors.ControlText;

		public LinearGradientMode GradientMode { get; } = LinearGradientMode.Vertical;

		public static string NameOf(TabScheme scheme) => NameOf(scheme.SchemeName);

		public static string NameOf(SchemeNames schemeName) => schemeName.ToString();
	}

	/// <summary>
	/// The base fill colours of the tab schemes.
	/// </summary>
	internal static class GlobalRes
	{
		public static Color TabSchemeGlobalTrees => SystemColors.Control;

		public static Color TabSchemeGlobalAdvanced => SystemColors.Window;
	}
}
