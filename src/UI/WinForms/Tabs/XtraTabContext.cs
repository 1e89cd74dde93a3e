/*
 * Colours tab controls with a set of nine named schemes and steps through those schemes in order.
 * The public constructor builds the schemes into a table keyed by name. GetSchemeAtIndex maps a
 * position to a scheme through SchemeNames, and NextSchemeIndex moves a stored position forward,
 * skipping the scheme already in use. ApplyScheme walks a control's properties, colours controls
 * tagged "Tab" or "TabContent" and descends into other controls. It keeps one gradient painter per
 * control, so calling it again replaces that painter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Resources;
using System.Windows.Forms;
using DevExpress.XtraTab;
using BralaNex.Utils;

namespace BralaNex.UI.WinForms.Tabs
{
	internal partial class XtraTabContext
	{
		private readonly Control parentControl;

		/// <summary>
		/// Maps each scheme's Name to its TabScheme; GetSchemeAtIndex reads it by the name derived
		/// from a SchemeNames position.
		/// </summary>
		private readonly Hashtable schemes;

		/// <summary>
		/// The position, in SchemeNames order, last chosen by NextSchemeIndex; it starts at 0.
		/// </summary>
		private int schemeIndex;

		/// <summary>
		/// The gradient Paint handler added to each control, with its brush, so applying a scheme
		/// again replaces it.
		/// </summary>
		private readonly Dictionary<Control, (PaintEventHandler Paint, Brush Brush)> gradientPainters = new Dictionary<Control, (PaintEventHandler Paint, Brush Brush)>();

		public XtraTabContext(Control control)
		{
			// Each scheme pairs a name with a resource and a colour; the first uses a transparent
			// colour and a different resource from the rest.
			TabScheme one = new TabScheme(TabScheme.SchemeNames.GlobalAdvanced, GlobalRes.TabSchemeGlobalTrees, Color.Transparent);
			TabScheme two = new TabScheme(TabScheme.SchemeNames.EsBalancing, GlobalRes.TabSchemeGlobalAdvanced, SystemColors.HotTrack);
			TabScheme three = new TabScheme(TabScheme.SchemeNames.VltScheduling, GlobalRes.TabSchemeGlobalAdvanced, Color.FromArgb(171, 173, 179));
			TabScheme four = new TabScheme(TabScheme.SchemeNames.VltStopping, GlobalRes.TabSchemeGlobalAdvanced, Color.FromArgb(241, 109, 119));
			TabScheme five = new TabScheme(TabScheme.SchemeNames.Blasting, GlobalRes.TabSchemeGlobalAdvanced, Color.FromArgb(250, 250, 82));
			TabScheme six = new TabScheme(TabScheme.SchemeNames.DetailSchedule, GlobalRes.TabSchemeGlobalAdvanced, Color.FromArgb(10, 161, 254));
			TabScheme seven = new TabScheme(TabScheme.SchemeNames.WastePassesVenting, GlobalRes.TabSchemeGlobalAdvanced, Color.FromArgb(250, 222, 98));
			TabScheme eight = new TabScheme(TabScheme.SchemeNames.SectionalCollector, GlobalRes.TabSchemeGlobalAdvanced, Color.FromArgb(131, 45, 241));
			TabScheme nine = new TabScheme(TabScheme.SchemeNames.ResonaVentSimple, GlobalRes.TabSchemeGlobalAdvanced, Color.FromArgb(56, 194, 218));
			this.parentControl = control;
			this.schemes = new Hashtable();
			// Hashtable.Add throws on a duplicate key, so every scheme name must be distinct,
			// which also lets NextSchemeIndex stop skipping.
			this.schemes.Add(one.Name, one);
			this.schemes.Add(two.Name, two);
			this.schemes.Add(three.Name, three);
			this.schemes.Add(four.Name, four);
			this.schemes.Add(five.Name, five);
			this.schemes.Add(six.Name, six);
			this.schemes.Add(seven.Name, seven);
			this.schemes.Add(eight.Name, eight);
			this.schemes.Add(nine.Name, nine);
			this.schemeIndex = 0;
		}

		/// <summary>
		/// The given table is shared rather than copied, so both contexts see the same scheme
		/// objects.
		/// </summary>
		private XtraTabContext(Control control, int index, Hashtable schemeTable)
		{
			this.parentControl = control;
			this.schemeIndex = index;
			this.schemes = schemeTable;
		}

		public void ApplyScheme(Control parent, TabScheme scheme)
		{
			// Child controls are found as values of the parent's component properties, so a
			// control is visited only if some property returns it.
			PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(parent);
			for (int i = 0; i < properties.Count; i++)
			{
				PropertyDescriptor property = properties[i];
				object value = property.GetValue(parent);
				if (value is Control control)
				{
					if (control.Tag is string)
					{
						if ((string)control.Tag == "Tab")
						{
							// A FillColors of 1 gives a solid fill and 2 gives a gradient; any
							// other count leaves the tab unchanged.
							if (scheme.FillColors == 1)
							{
								control.BackColor = scheme.FillColor0;
								control.ForeColor = scheme.TextColor;
							}
							else if (scheme.FillColors == 2)
							{
								// The brush spans the control's client rectangle as it is at this
								// call.
								LinearGradientBrush? gradientBrush = new LinearGradientBrush(control.ClientRectangle, scheme.FillColor0, scheme.FillColor1, scheme.GradientMode);
								// The handler and brush of an earlier call are removed and released,
								// so applying a two-colour scheme again leaves one handler on the control.
								if (gradientPainters.TryGetValue(control, out var previous))
								{
									control.Paint -= previous.Paint;
									previous.Brush.Dispose();
								}
								PaintEventHandler paint = delegate(object sender, PaintEventArgs e)
								{
									// The handler expects the painted control to be an
									// XtraTabControl, since this cast throws for any other type.
									XtraTabControl xtraTabControl = (XtraTabControl)sender;
									e.Graphics.FillRectangle(gradientBrush, xtraTabControl.ClientRectangle);
								};
								control.Paint += paint;
								gradientPainters[control] = (paint, gradientBrush);
								control.ForeColor = scheme.TextColor;
							}
						}
						else if ((string)control.Tag == "TabContent")
						{
							control.BackColor = scheme.FillColor0;
						}
					}
					else if (control.GetType() != typeof(XtraTabPage))
					{
						// Only controls without a string Tag are searched further, and XtraTabPage
						// is excluded; a control with any other string Tag is neither coloured nor
						// searched.
						this.ApplyScheme(control, scheme);
					}
				}
			}
		}

		/// <summary>
		/// Example: with schemeIndex 2 and current the scheme at 3, the index moves to 3, matches
		/// current by name, recurses, and returns 4.
		/// </summary>
		public int NextSchemeIndex(TabScheme current)
		{
			// The index runs over the 9 schemes, 0 to 8, and then wraps to 0, for example 8 goes to 0.
			if (this.schemeIndex < 8)
			{
				this.schemeIndex++;
			}
			else
			{
				this.schemeIndex = 0;
			}
			TabScheme schemeAtIndex = this.GetSchemeAtIndex(this.schemeIndex);
			if (current.Name == schemeAtIndex.Name)
			{
				return this.NextSchemeIndex(schemeAtIndex);
			}
			return this.schemeIndex;
		}

		/// <summary>
		/// The scheme at a position in SchemeNames order, which is the order they are built in.
		/// </summary>
		public TabScheme GetSchemeAtIndex(int index)
		{
			return (TabScheme)this.schemes[TabScheme.NameOf((TabScheme.SchemeNames)index)];
		}

		private class SchemeNameComparer : IComparer
		{
			public SchemeNameComparer(TabScheme scheme)
			{
				this.scheme = scheme;
			}

			/// <summary>
			/// x must be a boxed SchemeNames value, because the cast throws for anything else.
			/// </summary>
			public int Compare(object x, object y)
			{
				return TabScheme.NameOf(this.scheme).CompareTo(TabScheme.NameOf((TabScheme.SchemeNames)x));
			}

			private readonly TabScheme scheme;
		}
	}
}
