/*
 * Describes one property for grid display and validation. FromPropertyInfo reads the property's
 * attributes once and stores the results, so later reads of the flags and messages do no
 * reflection.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace BralaNex.Utils
{
	public class PropertyData
	{
		public PropertyInfo Property { get; }
		/// <summary>
		/// The name is read from the wrapped PropertyInfo, so it always matches the reflected
		/// member.
		/// </summary>
		public string       Name => Property.Name;
		public bool         Skip => _skip;
		public bool         Required => _required;
		public string       RequiredMessage { get; }
		public string       DisplayName { get; }
		public bool         GridHidden => _gridHidden;
		public bool         IsPrimaryKey { get; }

		private readonly bool _skip;
		private readonly bool _required;
		private readonly bool _gridHidden;

		public PropertyData(PropertyInfo property, bool skip, bool required, string requiredMessage,
			string displayName, bool gridHidden, bool isPrimaryKey)
		{
			Property        = property;
			_skip           = skip;
			_required       = required;
			RequiredMessage = requiredMessage;
			DisplayName     = displayName;
			_gridHidden     = gridHidden;
			IsPrimaryKey    = isPrimaryKey;
		}

		/// <summary>
		/// Reads the grid settings of a property from its attributes.
		/// </summary>
		public static PropertyData FromPropertyInfo(PropertyInfo property)
		{
			// The Required attribute is fetched once and feeds both the flag and the message.
			// Without it, RequiredMessage is null.
			var required = property.GetCustomAttribute<RequiredAttribute>();
			// Skip is set by the SQLite Ignore attribute. DisplayName falls back to the property
			// name, so an unattributed property named Depth shows as "Depth".
			return new PropertyData(property,
				property.GetCustomAttribute<SQLite.IgnoreAttribute>() != null,
				required != null,
				required?.ErrorMessage,
				property.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? property.Name,
				property.GetCustomAttribute<BralaNex.Model.GridHiddenAttribute>() != null,
				property.GetCustomAttribute<SQLite.PrimaryKeyAttribute>() != null);
		}
	}
}
