namespace BralaNex.Resources.Classes
{
	/// <summary>
	/// The API's JSON shape of a record type with its unit.
	/// </summary>
	public class ScriptRecordTypeWithUnitModel
	{
		public int? Id { get; set; }
		public string shortName { get; set; }
		public string name { get; set; }
		public double? minRange { get; set; }
		public double? maxRange { get; set; }
		public string favourite { get; set; }
		public string history { get; set; }
		public string unit { get; set; }
		public double unitAddition { get; set; }
		public double unitMultiplication { get; set; }
	}

	/// <summary>
	/// The API's JSON shape of a respiratory protection.
	/// </summary>
	public class ScriptNoteRespImpairmentModel
	{
		public int? Id { get; set; }
		public string name { get; set; }
		[Newtonsoft.Json.JsonProperty("IsActive")]
		public string active { get; set; }
	}

	/// <summary>
	/// The API's JSON shape of a unit.
	/// </summary>
	public class ScriptNoteUnitModel
	{
		public int? Id { get; set; }
		public string name { get; set; }
		public string metricDefault { get; set; }
		public string customUnit { get; set; }
		public double? customtoMetricAddition { get; set; }
		public double? customToMetricMultiplication { get; set; }
	}

	/// <summary>
	/// The API's JSON shape of a record type.
	/// </summary>
	public class ScriptNoteRecordTypeModel
	{
		public int? Id { get; set; }
		public string shortName { get; set; }
		public string name { get; set; }
		public double? minRange { get; set; }
		public double? maxRange { get; set; }
		public string favourite { get; set; }
		public string history { get; set; }
		public string useCustomUnit { get; set; }
		public int unitId { get; set; }
	}
}
