using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BralaNex.Utils;

namespace BralaNex.Model;

/// <summary>
/// Provides foundational support for tracking changes made to a data model, including property modifications, identifier
/// generation, and JSON deserialization. Implements the ITracksStateChange and INotifyPropertyChanged interfaces to
/// enable change detection and UI binding scenarios.
/// </summary>
/// <remarks>TrackChangeProperties is intended to be used as a base class for data models that require change tracking
/// and state management, such as marking items as new, modified, or deleted. It exposes properties and events commonly
/// used in disconnected data workflows and UI binding. Thread safety is not guaranteed; concurrent access should be
/// managed by the implementer.</remarks>
[Serializable]
public abstract class TrackChangeProperties : ITracksStateChange, INotifyPropertyChanged
{
  /// <summary>
  /// Gets the unique identifier as a string representation.
  /// </summary>
  /// <remarks>Derived classes should override this property to implement their own identifier logic.</remarks>
  [GridHidden]
  public virtual string IdString => null;

  /// <summary>
  /// Gets or sets a value indicating whether the underlying data model has been modified and requires saving.
  /// </summary>
  [GridHidden]
  [SQLite.Ignore]
  public bool IsModified { get; set; } = true;

  /// <summary>
  /// Gets or sets a value indicating whether this instance represents a new item that has not yet been saved.
  /// </summary>
  [GridHidden]
  [SQLite.Ignore]
  public bool IsNew { get; set; } = true;

  /// <summary>
  /// Gets or sets a value indicating whether the underlying record has been marked as deleted.
  /// </summary>
  [GridHidden]
  public bool IsDeleted { get; set; }

  /// <summary>
  /// Gets or sets a value indicating whether the data requires synchronization with the backend.
  /// </summary>
  [GridHidden]
  public bool RequiresSync { get; set; } = true;

  /// <summary>
  /// Gets or sets a value indicating whether this entry was created offline and requires synchronization with the backend.
  /// </summary>
  [GridHidden]
  public bool OfflineEntry { get; set; } = true;

  /// <summary>
  /// Gets or sets the timestamp indicating when the entity was last updated.
  /// </summary>
  [GridHidden]
  public DateTime? UpdatedAt { get; set; }

  /// <summary>
  /// Gets or sets the creation timestamp of the entity.
  /// </summary>
  [GridHidden]
  public DateTime? CreatedAt { get; set; }

  /// <summary>
  /// Gets or sets the set of field names that have been modified.
  /// </summary>
  [GridHidden]
  [SQLite.Ignore]
  public HashSet<string> ModifiedFields { get; private set; } = [];

  /// <summary>
  /// Gets the state of the item in a child collection, from its New, Modified and Deleted flags.
  /// </summary>
  [GridHidden]
  public ObjectState CollectionState =>
    IsDeleted ? ObjectState.Deleted : IsNew ? ObjectState.Added : IsModified ? ObjectState.Modified : ObjectState.Active;

  /// <summary>
  /// Stores the baseline values of all tracked properties.
  /// </summary>
  private Dictionary<string, object> originalValues;

  /// <summary>
  /// True if StartTrackingPerFieldChanges was last called with originalValues
  /// </summary>
  private bool trackingOriginalValues = false;

  /// <summary>
  /// Occurs when a property value changes.
  /// </summary>
  public event PropertyChangedEventHandler PropertyChanged;

  /// <summary>
  /// Thread-safe cache of PropertyData for each type, to avoid reflection costs at startup and save time
  /// when database is first loaded.
  /// </summary>
  private static readonly ConcurrentDictionary<Type, Dictionary<string, PropertyData>> TypePropertyCache
    = new();

  /// <summary>
  /// Returns a dictionary of all public, writable properties for this type, caching the result for future use.
  /// </summary>
  public Dictionary<string, PropertyData> GetCachedPropertyInfos()
  {
    // The cache is keyed by the runtime type, so each derived model gets its own property map even
    // though this method lives on the base class.
    // GetOrAdd may run the factory more than once under contention, but only one dictionary is
    // kept per type, so the factory must stay free of side effects.
    return TypePropertyCache.GetOrAdd(GetType(), type =>
      {
          // Indexers and read-only properties are excluded because they cannot be read or restored
          // by name; ModifiedFields is excluded so the tracking set never tracks itself.
          var props = type.GetProperties()
              .Where(p => p.CanRead && p.CanWrite
                  && p.GetIndexParameters().Length == 0
                  && p.Name != nameof(ModifiedFields))
              .Select(p => PropertyData.FromPropertyInfo(p))
              .ToList();

          // ToDictionary throws on duplicate names, for example when a derived class hides a base
          // property with "new", so such a model fails here on first use.
          return props.ToDictionary(p => p.Name, p => p);
      });
  }

  /// <summary>
  /// Initializes and begins tracking per-field changes for this instance.
  /// </summary>
  public virtual void StartTrackingPerFieldChanges()
  {
    // Baselines are filled with type defaults, not current values, so the comparison branch in
    // OnPropertyChanged stays off and every changed field is recorded.
    trackingOriginalValues = false;

    ModifiedFields.Clear();

    // Clearing IsNew and IsModified marks the instance as freshly loaded; a later property change
    // sets IsModified again.
    IsNew = false;
    IsModified = false;

    originalValues = new Dictionary<string, object>();
    foreach (var prop in GetCachedPropertyInfos().Values)
    {
      // Value types get their default, such as 0, false or Guid.Empty, and reference types get
      // null, so GetOriginalValue returns a default rather than the loaded value.
      object val = prop.Property.PropertyType.IsValueType
          ? Activator.CreateInstance(prop.Property.PropertyType)
          : null;

      // A default DateTime is 0001-01-01; the baseline uses the Unix epoch instead. A nullable
      // DateTime property stays null because its type is not a value type.
      if(val is DateTime)
              val = new DateTime(1970, 1, 1);

      originalValues[prop.Name] = val;
    }
  }

  /// <summary>
  /// Determines whether the specified field has been modified since the last save.
  /// </summary>
  public virtual bool IsFieldModified(string fieldName)
    => ModifiedFields.Contains(fieldName);

  /// <summary>
  /// Retrieves the original value of a specified property by name before any modifications.
  /// </summary>
  /// <param name="fieldName">The name of the property to retrieve the original value for.</param>
  public virtual object GetOriginalValue(string fieldName)
  {
    // Returns null when tracking has not started, the name is null or the field is not tracked, so
    // callers cannot tell "unknown" apart from an original value of null.
    return originalValues != null && fieldName != null && originalValues.TryGetValue(fieldName, out var value)
        ? value
        : null;
  }

  /// <summary>
  /// Marks the instance and the corresponding field as modified and raises <see cref="PropertyChanged"/>.
  /// </summary>
  /// <param name="propertyName">The name of the property that changed.</param>
  protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
  {
    // Any change marks the whole record as modified, even one that later returns to its original
    // value.
    if(IsModified == false)
      IsModified = true;

    // Ensure OfflineEntry is promoted to RequiresSync when a child collection changes
    if(RequiresSync == false && OfflineEntry && IsNew == false && IsDeleted == false)
      RequiresSync = true;

    // Track modified fields if we're using the modified fields tracking
    if(!string.IsNullOrEmpty(propertyName)
        && originalValues != null && propertyName != nameof(IsModified))
    {
      // If tracking original values, update modified fields by comparing with original values
      if(trackingOriginalValues)
      {
        // A name with no matching public property yields null, which then counts as a change
        // unless the original is also null.
        var currentValue = GetType().GetProperty(propertyName)?.GetValue(this);
        var originalValue = GetOriginalValue(propertyName);

        // object.Equals compares boxed values, so an int 5 and a long 5 are treated as different.
        if(!Equals(currentValue, originalValue))
        {
          ModifiedFields.Add(propertyName);
        }
        else
        {
          // Setting a field back to its original value removes it from the set, so ModifiedFields
          // holds only the fields that differ right now.
          ModifiedFields.Remove(propertyName);
        }
      }
      else if(ModifiedFields.Contains(propertyName) == false)
        ModifiedFields.Add(propertyName);
    }

    // The event fires after the flags and ModifiedFields are updated, so handlers see the new
    // tracking state.
    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
  }

  /// <summary>
  /// Called by a property setter before it changes its value; the baselines are already held
  /// from StartTrackingPerFieldChanges, so nothing more is kept here.
  /// </summary>
  protected void PropertyValueChanging([CallerMemberName] string propertyName = null)
  {
  }

  /// <summary>
  /// Called by a property setter after it changed its value.
  /// </summary>
  protected void PropertyValueChanged([CallerMemberName] string propertyName = null)
    => OnPropertyChanged(propertyName);

  /// <summary>
  /// Returns a default id based on today's date and time.
  /// </summary>
  /// <param name="type">The type of data that needs an id default.</param>
  /// <returns></returns>
  private static object GetDefaultId(Type type)
  {
    // Guid keys get a fresh random value; every other key type receives a timestamp string.
    if(type == typeof(Guid))
      return Guid.NewGuid();

    // Ensure record always gets an Id
    return DateTime.Now.ToString("yyyyMMddHHmmssffff");
  }

  /// <summary>
  /// Assigns a valid identifier to the current instance if the identifier is currently empty, null, or set to its
  /// default value; otherwise, leaves the existing identifier unchanged.
  /// </summary>
  /// <remarks>Override this method in a derived class to provide custom logic for determining whether an
  /// identifier needs to be set and how it should be generated. This is useful when your entity uses a different
  /// identifier type or requires custom identifier assignment behavior. Call this method to ensure that the instance
  /// has a valid identifier before performing operations that require a non-default identifier.</remarks>
  public virtual void SetIdIfNeeded()
  {
    // Only a public property literally named "Id" is looked up; a model without one is left
    // unchanged.
    var idProp = GetType().GetProperty("Id");
    if(idProp != null)
    {
      var idValue = idProp.GetValue(this);
      // Equals(0) matches only an int zero; a long or short Id of zero will not be replaced.
      bool needsSetting = idValue == null
          || idValue.Equals(Guid.Empty)
          || idValue.Equals(0);

      if(needsSetting)
      {
        var idType = idProp.PropertyType;
        // For a non-Guid Id this yields a string such as "202401311530451234" from
        // yyyyMMddHHmmssffff, which only a string Id can hold; an int Id is left to the store.
        var newId = GetDefaultId(idType);

        if(!idType.IsInstanceOfType(newId))
          return;
        idProp.SetValue(this, newId);
      }
    }
  }

  /// <summary>
  /// Updates the current object from the specified JSON string and resets per-field change tracking.
  /// </summary>
  /// <param name="jsonString">A JSON-formatted string containing the data for the object.</param>
  public virtual void UpdateFromJSON(string jsonString)
  {
    // Only the tracking is reset here; derived classes read the JSON themselves and must call this
    // after applying values, or the applied fields count as modified.
    StartTrackingPerFieldChanges();
  }

  /// <summary>
  /// Loads offline child rows from the specified SQLite database connection.
  /// </summary>
  /// <param name="db"></param>
  public virtual void LoadOfflineChildRows(SQLite.SQLiteConnection db = null)
  {
  }

  /// <summary>
  /// Saves offline child rows to the specified SQLite database connection.
  /// </summary>
  /// <param name="db">The database connection that should be used to save</param>
  public virtual void SaveOfflineChildRows(SQLite.SQLiteConnection db = null)
  {
  }
}
