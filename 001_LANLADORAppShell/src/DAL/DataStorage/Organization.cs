/*
 * Maps an organization to an SQLite table with a string key and cascaded projects, and builds a
 * shared Default instance that seeds the static Values list.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace LANLADOR.AppShell.DAL.DataStorage
{
    public class Organization
    {
        protected internal Organization(string id, string name)
        {
            this.Id = id;
            this.Name = name;
        }

        /// <summary>
        /// Needed so SQLite can create instances when reading rows.
        /// </summary>
        public Organization()
        {
        }

        public static readonly Organization Default;
        /// <summary>
        /// Default must be assigned before Values, or the list would hold null.
        /// </summary>
        static Organization()
        {
            Guid tempId = Guid.Empty;
            Default = new Organization(tempId.ToString(), "DEFAULT");
            Values = new List<Organization> { Default };
        }
        public static readonly List<Organization> Values;

        [PrimaryKey]
        public string Id { get; set; }
         
        public string Name { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.CascadeInsert | CascadeOperation.CascadeDelete | CascadeOperation.CascadeRead)]
        public ICollection<Project> Projects { get; set; }


        public override string ToString()
        {
            return this.Name;
        }
    }
}
