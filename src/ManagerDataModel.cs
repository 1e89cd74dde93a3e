/*
 * Stores the inherited user fields in a separate Managers table.
 */
using System;
using Newtonsoft.Json;
using SQLite;
using BralaNex.DataAccess;

namespace BralaNex
{
    [Serializable]
    [Table("Managers")]
    public class ManagerDataModel : UserDataModel
    {
    }
}
