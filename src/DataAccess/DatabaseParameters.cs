/*
 * Plain data holders for the data-access layer, with no behaviour beyond storing properties. There
 * are two sets of optional filter criteria and a record of an endpoint and type name with its last
 * access time. There is also an error report for a failed change and a row type stored in the
 * SQLite table SyncInfo.
 */
using System;
using SQLite;

namespace BralaNex.DataAccess;

/// <summary>
/// Every criterion is nullable, so a caller can leave any of them unset.
/// </summary>
public class TypeAndStationFilterParams
{
    public int? StationId { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public int? ReasonId { get; set; }
    public Guid? RecordedBy { get; set; }
    public int? RecordTypeId { get; set; }
}

/// <summary>
/// Selects the annotations of a plan; a null criterion does not restrict.
/// </summary>
public class AnnotationsFilterParams
{
    public Guid? PlanId { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
}

public class DataAccessInfo(string? endPoint, string? typeName)
{
    private string endPoint = endPoint;
    private string typeName = typeName;
    /// <summary>
    /// Holds DateTime.MinValue until a caller sets it.
    /// </summary>
    private DateTime lastAccessTime;

    public string EndPoint { get => endPoint; set => endPoint = value; }
    public string TypeName { get => typeName; set => typeName = value; }
    public DateTime LastAccessTime
    {
        get => lastAccessTime;
        set => lastAccessTime = value;
    }

}

/// <summary>
/// Keeps the short text meant for the user apart from the full error detail.
/// </summary>
public class ChangeProcessingError
{
    private string operation;
    private string itemName;
    private string userMessage;
    private string fullError;

    public string Operation
    {
        get => operation;
        set => operation = value;
    }

    public string ItemName
    {
        get => itemName;
        set => itemName = value;
    }

    public string UserMessage
    {
        get => userMessage;
        set => userMessage = value;
    }

    public string FullError
    {
        get => fullError;
        set => fullError = value;
    }
}

[Table("SyncInfo")]
public class SyncInfo
{
    private int id;
    private DateTime lastSync;

    /// <summary>
    /// Marks Id as the key of the SyncInfo table, so each row needs its own Id.
    /// </summary>
    [PrimaryKey]
    public int Id { get => id; set => id = value; }

    public DateTime LastSync
    {
        get => lastSync;
        set => lastSync = value;
    }
}
