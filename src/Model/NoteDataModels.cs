using System;
using System.Web;
using SQLite;
using System.ComponentModel;
using VentsimObjects;
using BralaNex.Resources.Classes;


namespace BralaNex.Model
{
    /// <summary>
    /// A record type with its unit, as stored in the RecordTypeWithUnit table
    /// </summary>

    [Serializable]

    [Table("RecordTypeWithUnit")]
    public class RecordTypeWithUnitDataModel : TrackChangeProperties
    {

        /// <summary>
        /// This column Holds the Primary Key of the Table
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        [GridHidden]
        public int Id { get; set; }

        /// <summary>
        /// This column holds the Id String 
        /// </summary>
        public override string IdString => $"RecordTypeWithUnit(Id={Id})";

        /// <summary>
        /// This column holds the short name 
        /// </summary>
        public string ShortName { get; set; }

        /// <summary>
        /// This column holds the Name 
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// This column holds the value of Metric / Imperial value 
        /// </summary>
        public double? MinRange { get; set; }

        /// <summary>
        /// This column holds the value of Metric / Imperial value 
        /// </summary>
        public double? MaxRange { get; set; }
        
        /// <summary>
        /// This column holds the value of Boolean data
        /// </summary>
        public bool Favourite { get; set; } = true;

        /// <summary>
        /// This column holds the value of History
        /// </summary>
        public bool History { get; set; } = true;

        /// <summary>
        /// This column holds the value of Unit
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// This column holds the value of unit for addition
        /// </summary>
        public double UnitAddition { get; set; }

        /// <summary>
        /// This column holds the value of unit for multiplication
        /// </summary>
        public double UnitMultiplication { get; set; }

        /// <summary>
        /// Override ToString method of the Class
        /// </summary>
        /// <returns>String</returns>
        public override string ToString() => $"Id: {Id}";

        /// <summary>
        /// This method is used to update values of properties of JSON object 
        /// </summary>
        /// <param name="jsonString">String</param>
        public override void UpdateFromJSON(string jsonString)
        {
            // Every field is overwritten from the payload, including ones absent from the JSON,
            // which come back as their defaults rather than keeping the local value.
            ScriptRecordTypeWithUnitModel dto = Newtonsoft.Json.JsonConvert.DeserializeObject<ScriptRecordTypeWithUnitModel>(jsonString);
            ShortName = dto.shortName;
            Name = dto.name;
            // The range values stay nullable, so a missing bound stays null and no limit is
            // applied on that side instead of defaulting to 0.
            MinRange = dto.minRange;
            MaxRange = dto.maxRange;
            // Only the exact lowercase string "true" sets the flag; "True", "1", null or a missing
            // field all store false, so a server sending another spelling silently clears it.
            Favourite = dto.favourite == "true";
            History = dto.history == "true";
            Unit = dto.unit;
            // The addition and multiplication values here are plain doubles, so a missing field
            // becomes 0 rather than null; a multiplier of 0 would turn every converted value into
            // the addition alone.
            UnitAddition = dto.unitAddition;
            UnitMultiplication = dto.unitMultiplication;
            // dto.Id is nullable and read with .Value, so a payload without an Id throws
            // InvalidOperationException after the earlier fields are already assigned, leaving the
            // record half updated.
            Id = dto.Id.Value;
        }
    }

    /// <summary>
    /// A respiratory protection option, as stored in the RespiratoryProtection table
    /// </summary>

    [Serializable]

    [Table("RespiratoryProtection")]
    public class RespiratoryProtectionDataModel : TrackChangeProperties
    {

        /// <summary>
        /// This column Holds the Primary Key of the Table
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        [GridHidden]
        public int Id { get; set; }

        /// <summary>
        /// This column holds the Id String 
        /// </summary>
        public override string IdString => $"RespiratoryProtection(Id={Id})";

        /// <summary>
        /// This column holds the Name 
        /// </summary>                
        [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "Name is required")]
        public string Name { get; set; }

        /// <summary>
        /// This column holds the value of Boolean data
        /// </summary>
        [GridColumnWidth(70)]
        [GridCentre]
        public bool IsActive { get; set; } = true;

        /// <summary>
        /// Override ToString method of the Class
        /// </summary>
        /// <returns>String</returns>
        public override string ToString() => $"Id: {Id}";

        /// <summary>
        /// This method is used to update values of properties of JSON object 
        /// </summary>
        /// <param name="jsonString">String</param>
        public override void UpdateFromJSON(string jsonString)
        {
            ScriptNoteRespImpairmentModel dto = Newtonsoft.Json.JsonConvert.DeserializeObject<ScriptNoteRespImpairmentModel>(jsonString);
            Name = dto.name;
            // Only the exact lowercase string "true" marks the option active; any other text,
            // including null, stores false.
            IsActive = dto.active == "true";
            // Reading .Value throws when the payload has no Id, after Name and IsActive have
            // already been changed.
            Id = dto.Id.Value;
        }
    }

    /// <summary>
    /// A unit with its custom conversion, as stored in the Units table
    /// </summary>

    [Serializable]

    [Table("Units")]
    public class UnitDataModel : TrackChangeProperties
    {

        /// <summary>
        /// This column Holds the Primary Key of the Table
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        [GridHidden]        
        public int Id { get; set; }

        /// <summary>
        /// This column holds the Id String 
        /// </summary>
        public override string IdString => $"Unit(Id={Id})";

        /// <summary>
        /// This column holds the Name 
        /// </summary>
        [ReadOnly(true)]
        public string Name { get; set; }

        /// <summary>
        /// This column holds the Metric Default 
        /// </summary>
        [ReadOnly(true)]
        public string MetricDefault { get; set; }

        /// <summary>
        /// This column holds the Custom Unit 
        /// </summary>
        public string CustomUnit { get; set; }
        
        /// <summary>
        /// This column holds the CustomToMetricAddition 
        /// </summary>
        [GridCentre]
        [GridColumnWidth(80)]
        public double? CustomToMetricAddition { get; set; }
        
        /// <summary>
        /// This column holds the CustomToMetricMultiplication 
        /// </summary>
        [GridCentre]
        [GridColumnWidth(80)]
        public double? CustomToMetricMultiplication { get; set; }

        /// <summary>
        /// Override ToString method of the Class
        /// </summary>
        /// <returns>String</returns>
        public override string ToString() => $"Id: {Id}";

        /// <summary>
        /// This method is used to update values of properties of JSON object 
        /// </summary>
        /// <param name="jsonString">String</param>
        public override void UpdateFromJSON(string jsonString)
        {
            ScriptNoteUnitModel dto = Newtonsoft.Json.JsonConvert.DeserializeObject<ScriptNoteUnitModel>(jsonString);
            Name = dto.name;
            MetricDefault = dto.metricDefault;
            CustomUnit = dto.customUnit;
            // The JSON field name differs in case from the multiplication field below; the mapping
            // depends on the DTO's own names, so renaming either side breaks it without a compile
            // error.
            CustomToMetricAddition = dto.customtoMetricAddition;
            // Both conversion values are nullable, so a unit sent without them keeps null rather
            // than 0, and code converting custom to metric has to handle the missing case.
            CustomToMetricMultiplication = dto.customToMetricMultiplication;

            // A payload without an Id throws here, after the name, defaults and conversion values
            // have already been replaced.
            Id = dto.Id.Value;
        }
    }

    /// <summary>
    /// A record type, as stored in the RecordTypes table
    /// </summary>

    [Serializable]

    [Table("RecordTypes")]
    public class RecordTypeDataModel : TrackChangeProperties
    {

        /// <summary>
        /// This column Holds the Primary Key of the Table
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        [GridHidden]
        public int Id { get; set; }

        /// <summary>
        /// This column holds the Id String 
        /// </summary>
        public override string IdString => $"RecordType(Id={Id})";

        /// <summary>
        /// This column holds the Short Name
        /// </summary>
        [ReadOnly(true)]
        [GridCentre]
        [GridColumnWidth(50)]
        public string ShortName { get; set; }

        /// <summary>
        /// This column holds the Name 
        /// </summary>
        [ReadOnly(true)]
        public string Name { get; set; }

        /// <summary>
        /// This column holds the UnitId 
        /// </summary>
        [ReadOnly(true)]
        public int UnitId { get; set; }

        /// <summary>
        /// This column holds the Custom Unit 
        /// </summary>
        [GridCentre]
        [GridColumnWidth(70)]
        public bool? UseCustomUnit { get; set; }

        /// <summary>
        /// This column holds the MinRange value
        /// </summary>
        [GridCentre]
        [GridColumnWidth(70)]
        public double? MinRange { get; set; }

        /// <summary>
        /// This column holds the MaxRange value
        /// </summary>
        [GridColumnWidth(70)]
        [GridCentre]
        public double? MaxRange { get; set; }

        /// <summary>
        /// This column holds the value of Boolean data
        /// </summary>
        [GridColumnWidth(70)]
        [GridCentre]
        public bool Favourite { get; set; } = true;

        /// <summary>
        /// This column holds the value of History
        /// </summary>
        [GridColumnWidth(70)]
        [GridCentre]
        public bool History { get; set; } = true;

        /// <summary>
        /// Override ToString method of the Class
        /// </summary>
        /// <returns>String</returns>
        public override string ToString() => $"Id: {Id}";

        /// <summary>
        /// This method is used to update values of properties of JSON object 
        /// </summary>
        /// <param name="jsonString">String</param>
        public override void UpdateFromJSON(string jsonString)
        {
            ScriptNoteRecordTypeModel dto = Newtonsoft.Json.JsonConvert.DeserializeObject<ScriptNoteRecordTypeModel>(jsonString);
            ShortName = dto.shortName;
            Name = dto.name;
            MinRange = dto.minRange;
            MaxRange = dto.maxRange;
            // Only lowercase "true" counts; any other spelling or a missing value stores false,
            // overriding the true default the property starts with.
            Favourite = dto.favourite == "true";
            History = dto.history == "true";
            // Unlike the other flags, UseCustomUnit is nullable, yet this mapping always stores
            // true or false, so a refresh from the server never leaves it null.
            UseCustomUnit = dto.useCustomUnit == "true";
            // UnitId is taken as a plain int, so a missing unit id arrives as 0 instead of
            // failing, and the record then points at no existing unit row.
            UnitId = dto.unitId;
            // The id links this local row to the server record; reading .Value throws on a
            // payload without an Id, after the fields above are already overwritten.
            Id = dto.Id.Value;
        }
    }
}
