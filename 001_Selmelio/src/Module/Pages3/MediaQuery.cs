/*
 * Represents one breakpoint whose minimum and maximum widths are stored in the parent settings
 * item under keys built from the breakpoint type. When nothing is stored, it falls back to the
 * constructor defaults. Setters go through the parent, so every change invalidates style
 * overrides. The editor fields use the same keys, so saved edits are what the getters read back.
 */
using System.Text;
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Pages3
{
	public class MediaQuery
	{
		private MediaQueriesSettings Parent { get; }
		private string Prefix { get; }
		public BreakPointTypes Type { get; }
		private int MinimumDefault { get; }
		private int MaximumDefault { get; }

		public MediaQuery(
			MediaQueriesSettings item,
			BreakPointTypes type,
			int minDefault,
			int maxDefault
		) {
			Parent = item;
			Type = type;
			// Keys depend only on the type, so two queries built with the same type read and write
			// the same stored values.
			Prefix = $"mq{(int)Type}_";
			MinimumDefault = minDefault;
			MaximumDefault = maxDefault;
		}

		public int Minimum {
			get => Parent.Data.Get<int>(Prefix + "min")
				.OrDefault(MinimumDefault);
			set => Parent.Update(Prefix + "min", value);
		}

		public int Maximum {
			get => Parent.Data.Get<int>(Prefix + "max")
				.OrDefault(MaximumDefault);
			set => Parent.Update(Prefix + "max", value);
		}

		public string ToCssVariables() => new StringBuilder()
			.Append($"--{Type.ToName().ToLower()}-min:{Minimum}px;")
			.Append($"--{Type.ToName().ToLower()}-max:{Maximum}px;")
			.ToString();

		public string ToMediaQuery()
		{
			var sb = new StringBuilder("@media only screen");
			// A minimum of 0 and a maximum of 99999 both mean unbounded and are left out. With
			// Medium's defaults the result is "@media only screen and (min-width: 640px) and
			// (max-width: 1180px)", while UltraWide's defaults yield only the min-width part.
			if (Minimum > 0) {
				sb.Append($" and (min-width: {Minimum}px)");
			}
			if (Maximum < 99999) {
				sb.Append($" and (max-width: {Maximum}px)");
			}
			return sb.ToString();
		}

		public void Set(int? minimum, int? maximum)
		{
			if (minimum.HasValue) {
				Minimum = minimum.Value;
			}
			if (maximum.HasValue) {
				Maximum = maximum.Value;
			}
		}

		public string ToCss(string innerCss) =>
			new StringBuilder(ToMediaQuery())
				.Append("{").Append(innerCss).Append("}")
				.ToString();

		public StringBuilder ToCss(StringBuilder innerCss) =>
			new StringBuilder(ToMediaQuery())
				.Append("{").Append(innerCss).Append("}");

		public void AddTo(EditorTab tab)
		{
			tab.AddFields(
				MediaQueriesSettings.Spid, Parent.Id,
				new NumberField(Prefix + "min", Type.ToLabel() + " - Minimum Screen Width") {
					Description = $"Default is: {MinimumDefault}"
				},
				new NumberField(Prefix + "max", Type.ToLabel() + " - Maximum Screen Width") {
					Description = $"Default is: {MaximumDefault}"
				}
			);
		}
	}
}
