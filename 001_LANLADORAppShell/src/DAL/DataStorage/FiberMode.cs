/*
 * Defines the two fiber modes as fixed instances with translated text. They are listed in Values
 * for lookup and for seeding through SqliteDb.Seed.
 */
using System.Collections.Generic;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using SQLite;

namespace LANLADOR.AppShell.DAL.DataStorage
{
	public class FiberMode
	{
        public static readonly FiberMode SINGLEMODE = new FiberMode("Singlemode",
            Translations.DataStorage_FiberMode_SINGLEMODE_Text);

        public static readonly FiberMode MULTIMODE = new FiberMode("Multimode",
            Translations.DataStorage_FiberMode_Multimode_Text);

        /// <summary>
        /// SINGLEMODE and MULTIMODE are declared above this list, so their static initializers have
        /// already run and the list holds both instances rather than nulls.
        /// </summary>
        public static readonly List<FiberMode> Values = new List<FiberMode>
            {
                SINGLEMODE,
                MULTIMODE
            };
        [PrimaryKey]
        public string Id { get; set; }

        public string Text { get; set; }

        private FiberMode(string id, string text)
        {
            Id = id;
            Text = text;
        }

        /// <summary>
        /// Lets SQLite create instances from rows.
        /// </summary>
        public FiberMode() { }
        public override string ToString()
        {
            return Text;
        }

        public static FiberMode ForId(string id)
        {
            // Returns null when no predefined mode has this Id.
            return Values.Find(x => x.Id == id);
        }

        /// <summary>
        /// Equality looks only at Id, compared ordinally over at most 10000 characters. GetHashCode
        /// also uses Id, so equal modes hash alike, and a null Id hashes to -1.
        /// </summary>
        public override bool Equals(object obj)
		{
            var other = obj as FiberMode;
            if (other == null)
                return false;
            
            return string.CompareOrdinal(Id, 0, other.Id, 0, 10000) == 0;
		}

        public override int GetHashCode()
		{
            return Id?.GetHashCode() ?? -1;
		}
	}
}
