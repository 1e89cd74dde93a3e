namespace BralaNex.Model
{
	/// <summary>
	/// The state of an item in a child collection, deciding what is written for it.
	/// </summary>
	public enum ObjectState
	{
		Added,
		Modified,
		Deleted,
		Active
	}
}
