using System;

namespace BralaNex.Model
{
	/// <summary>
	/// An interface that represents a model that tracks the state of changes made to
	/// the model
	/// </summary>
	public interface ITracksStateChange
	{
		/// <summary>
		/// Gets a string to represent the items unique identifier, whether it is
		/// a string GUID or an integer converted to a string
		/// </summary>
		string IdString { get; }

		/// <summary>
		/// Gets or Sets a flag indicating the record was create locally
		/// </summary>
		bool IsNew { get; set; }

		/// <summary>
		/// Gets or Sets a flag indicating the record was updated locally
		/// </summary>
		bool IsModified { get; set; }

		/// <summary>
		/// Gets or Sets a flag indicating the record was deleted locally
		/// </summary>
		bool IsDeleted { get; set; }
		
		/// <summary>
		/// Gets or Sets a flag indicating the record need to be synchronized
		/// with the API when a network connection is available
		/// </summary>
		bool RequiresSync { get; set; }

		/// <summary>
		/// Gets or Sets a flag indicating the record was created locally
		/// </summary>
		bool OfflineEntry { get; set; }

		/// <summary>
		/// Gets or Sets the time the record was last updated in the API
		/// </summary>
		DateTime? UpdatedAt { get; set; }

		/// <summary>
		/// Gets or Sets the time the record was created in the API
		/// </summary>
		DateTime? CreatedAt { get; set; }
		
		/// <summary>
		/// Sets the id in an offline model is needed, the Api saves offline models
		/// with Id provided and online needs the id set explicitly). Integers need a
		/// default Id of -1, Guids need a default Id of new Guid()
		/// </summary>
		void SetIdIfNeeded();

		/// <summary>
		/// Runs to populate the model when you are creating a record from a JSON string in
		/// the decoding of an API return
		/// </summary>
		/// <param name="jsonString">
		/// The JSON string to be decoded
		/// </param>
		void UpdateFromJSON(string jsonString);

		/// <summary>
		/// Loads the child rows of the model from the local SQLite database.
		/// </summary>
		void LoadOfflineChildRows(SQLite.SQLiteConnection db = null);

		/// <summary>
		/// Saves the child rows of the model to the local SQLite database.
		/// </summary>
		void SaveOfflineChildRows(SQLite.SQLiteConnection db = null);
	}

	/// <summary>
	/// Represents the licence types the can be found in the API
	/// </summary>
	public enum noteLicenseTypes
	{
		/// <summary>
		/// DONTKNOW is -1, so the implicit values count up from VIEW_ONLY at 0, making FULL_LICENSE
		/// 10 and REMOTENETWORK 12. Inserting a member shifts every value after it, so new members
		/// belong at the end.
		/// </summary>
		DONTKNOW = -1,
		VIEW_ONLY,
		EVALUATION,
		PENDING,
		TRAININGCOURSE,
		UNIVERSITY,
		GOVERNMENT,
		RESEARCH,
		SUBSCRIPTION_3MONTHS,
		SUBSCRIPTION_6MONTHS,
		SUBSCRIPTION_12MONTHS,
		FULL_LICENSE,
		UNIVERSITYLTD,
		REMOTENETWORK,
	}

	/// <summary>
	/// Represents the Prodcuct types the can be found in the API
	/// </summary>
	public enum noteVersionTypes
	{
		/// <summary>
		/// Unnumbered members take the previous value plus one, so PUMPSIM_FULL_PREMIUM is 45 and
		/// VOLTSIM_FULL_PREMIUM is 105. Values in the gaps between numbered blocks are unused.
		/// </summary>
		DONTKNOW = -1,
		VIEWER = 0,
		DEMO_STANDARD,
		DEMO_ADVANCED,
		FULL_STANDARD,
		FULL_ADVANCED,
		FULL_PREMIUM,
		VENTLOG = 20,
		PUMPSIM_DEMO_STANDARD = 41,
		PUMPSIM_DEMO_ADVANCED,
		PUMPSIM_FULL_STANDARD,
		PUMPSIM_FULL_ADVANCED,
		PUMPSIM_FULL_PREMIUM,
		VENTSIM_LITE = 53,
		VENTSIM_CONTROL = 60,
		VENTSIM_FIRESAFETY = 70,
		VENTSIM_CONNECT = 80,
		VENTDUCT = 90,
		VOLTSIM_DEMO_STANDARD = 101,
		VOLTSIM_DEMO_ADVANCED,
		VOLTSIM_FULL_STANDARD,
		VOLTSIM_FULL_ADVANCED,
		VOLTSIM_FULL_PREMIUM,
		VENTSIM_TUNNELLING_DEMO = 110,
		VENTSIM_TUNNELLING,
		PUMPSIM_DESIGN_LIQUID = 120,
		PUMPSIM_DESIGN_GAS,
		PUMPSIM_DESIGN_PREMIUM,
		ENGINEERINGSUITE_DEMO = 130,
		ENGINEERINGSUITE_FULL,
		VENTSIM_CALCULATE = 140,
		VENTSIM_NOTE = 150
	}
}
