/*
 * Defines the fixed polarity choices None, A, B and C as instances whose Values list SqliteDb.Seed
 * writes into SQLite. None uses untranslated text, while A, B and C read their text from the
 * translation resources.
 */
using System;
using System.Collections.Generic;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using SQLite;

namespace LANLADOR.AppShell.DAL.DataStorage
{
	public class PolarityType
	{
        public static readonly PolarityType NONE = new PolarityType("None", "None");
        public static readonly PolarityType Polarity_A =
            new PolarityType("A", Translations.DataStorage_Polarity_A);
        public static readonly PolarityType Polarity_B =
			new PolarityType("B", Translations.DataStorage_Polarity_B);
        public static readonly PolarityType Polarity_C =
            new PolarityType("C", Translations.DataStorage_Polarity_C);
        
        /// <summary>
        /// Static initializers run in textual order, so this list must follow the four fields
        /// above. Placed earlier, it would hold nulls.
        /// </summary>
        public static readonly List<PolarityType> Values = new List<PolarityType>
            {
				NONE,
                Polarity_A,
                Polarity_B,
                Polarity_C
            };

        private PolarityType(String id, String text)
        {
            Id = id;
            Text = text;
        }

        public PolarityType() { }

        [PrimaryKey]
        public string Id { get; set; }
        public string Text { get; set; }

        public override string ToString()
        {
            return Text;
        }
	}
}
