/*
 * Defines the fixed set of pair mode constants, each an id with display text, listed in Values for
 * selection and lookup by id.
 */
using System.Collections.Generic;

namespace Gemini.Models.Constants
{
    public class PairMode
    {
        private PairMode(string id, string text)
        {
            Id = id;
            Text = text;
        }

        public override string ToString()
        {
            return Text;
        }

        #region Public Values

        public readonly string Id;
        public readonly string Text;

        public static readonly PairMode OFF = new PairMode("Off", "Off");
        public static readonly PairMode BEFORE_AFTER = new PairMode("BeforeAfter", "Before/After");
        public static readonly PairMode MATING_CONNECTOR = new PairMode("MatingConnector", "Mating Connectors");

        public static readonly List<PairMode> Values = new List<PairMode>
        {
           OFF, BEFORE_AFTER, MATING_CONNECTOR
        };

        #endregion

        /// <summary>
        /// Matches the stored id, not the display text, so "BeforeAfter" finds BEFORE_AFTER but
        /// "Before/After" returns null.
        /// </summary>
        public static PairMode ForId(string id)
        {
            return Values.Find(x => x.Id == id);
        }
    }
}
