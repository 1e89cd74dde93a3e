/*
 * Defines a user row for the SQLite Users table: an id, names, email, position, an active flag and
 * five role flags, with a display name built from the two names. Grid attributes on the members
 * set how a grid shows them. SetIdIfNeeded gives a row its key the first time it is needed.
 * UpdateFromJSON overwrites the stored fields from a serialized copy, then passes the same text to
 * the base class.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using SQLite;
using DevExpress.XtraEditors.DXErrorProvider;
using BralaNex.DataAccess;
using BralaNex.Model;

namespace BralaNex
{
    [Serializable]
    [Table("Users")]
    public class UserDataModel : TrackChangeProperties
    {
        /// <summary>
        /// Guid.Empty marks a user that has not yet been given a key; see SetIdIfNeeded.
        /// </summary>
        private Guid _id;

        [PrimaryKey]
        [GridHidden]
        public Guid Id
        {
            get => _id;
            set => _id = value;
        }

        public override string IdString => _id.ToString();

        [Required(ErrorMessage = "First Name is required")]
        public string Firstname { get; set; }
        [Required(ErrorMessage = "Last Name is required")]
        public string Lastname { get; set; }
        
        /// <summary>
        /// Derived and not stored: Firstname X and Lastname Y give "X Y". A null part leaves only
        /// the space beside the other name.
        /// </summary>
        public string Name => $"{Firstname} {Lastname}";
        [Required(ErrorMessage = "Email is required")]
        public string Email { get; set; }
        public string Position { get; set; }
        /// <summary>
        /// These attributes apply to IsActive despite the blank line; the same holds for Admin
        /// below.
        /// </summary>
        [GridColumnWidth(80)]
        [GridCentre]

        public bool IsActive { get; set; } = true;

        public override string ToString()
        {
            return Name;
        }

        [GridColumnWidth(80)]
        [GridCentre]

        public bool Admin { get; set; }
        [GridColumnWidth(80)]
        [GridCentre]
        public bool Manager { get; set; }
        [GridColumnWidth(80)]
        [GridCentre]
        public bool VentOfficer { get; set; }
        [GridColumnWidth(80)]
        [GridCentre]
        public bool ShiftSupervisor { get; set; }

        [GridCentre]
        [GridColumnWidth(80)]
        public bool Viewer { get; set; } = true;
        
        public override void SetIdIfNeeded()
        {
            // Only an empty key is replaced, so calling this twice keeps the first Guid.
            if (_id == Guid.Empty)
            {
                _id = Guid.NewGuid();
            }
        }
        
        /// <summary>
        /// Copies the identity, contact, active and role fields.
        /// </summary>
        public override void UpdateFromJSON(string jsonString)
        {
            // Properties absent from the text keep their defaults, so a missing Viewer or IsActive
            // comes back true. JSON of null gives a null object, and the next line then throws.
            var newObject = JsonConvert.DeserializeObject<UserDataModel>(jsonString);
            _id = newObject.Id;
            Email = newObject.Email;
            Firstname = newObject.Firstname;
            Lastname = newObject.Lastname;
            Position = newObject.Position;
            IsActive = newObject.IsActive;
                
            Admin = newObject.Admin;
            Manager = newObject.Manager;
            VentOfficer = newObject.VentOfficer;
            ShiftSupervisor = newObject.ShiftSupervisor;
            Viewer = newObject.Viewer;
            UpdatedAt = newObject.UpdatedAt;
            base.UpdateFromJSON(jsonString);
        }

    }
}
