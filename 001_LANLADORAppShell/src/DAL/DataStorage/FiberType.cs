/*
 * Lists the fiber types the app knows and gives SQLite a row shape with Id as primary key. Each
 * type is tied to a fiber mode by id only.
 */
using System;
using System.Collections.Generic;
using SQLite;

namespace LANLADOR.AppShell.DAL.DataStorage
{
	public class FiberType
    {
        /// <summary>
        /// The fiber types the database is seeded with: single-mode first, then multimode.
        /// </summary>
        public static readonly List<FiberType> Values = new List<FiberType>
            {
                new FiberType("SMF", "SMF", FiberMode.SINGLEMODE),
                new FiberType("OS1", "OS1", FiberMode.SINGLEMODE),
                new FiberType("OS2", "OS2", FiberMode.SINGLEMODE),
                new FiberType("MMF", "MMF", FiberMode.MULTIMODE),
                new FiberType("OM1", "OM1", FiberMode.MULTIMODE),
                new FiberType("OM2", "OM2", FiberMode.MULTIMODE),
                new FiberType("OM3", "OM3", FiberMode.MULTIMODE),
                new FiberType("OM4", "OM4", FiberMode.MULTIMODE)
            };

        [PrimaryKey]
        public string Id { get; set; }

        public string Text { get;set; }

        /// <summary>
        /// Holds a FiberMode.Id such as "Singlemode". There is no navigation property to the
        /// FiberMode row.
        /// </summary>
        public string FiberModeId { get;set; }

        public override string ToString()
        {
            return Text;
        }

        /// <summary>
        /// Lets SQLite create instances from rows.
        /// </summary>
        public FiberType() { }

        public FiberType(String id, String text, FiberMode mode)
        {
            Id = id;
            Text = text;
            // mode must not be null, since its Id is read here.
            FiberModeId = mode.Id;
		}

        
    } 
}
