/*
 * Defines a closed set of fiber type constants, each pairing a lookup id and display text with a
 * FiberMode, plus lists of them and lookups by id or by mode. Instances come only from the private
 * constructor, so the static fields are the whole set.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gemini.Models.Constants
{
    public class FiberType
    {
        private FiberType(string id, string text, FiberMode mode)
        {
            Id = id;
            Text = text;
            Mode = mode;
        }

        /// <summary>
        /// A null mode returns the shared Values list itself, not a copy, so a caller that adds to
        /// it changes every later lookup. Any other mode builds a new filtered list.
        /// </summary>
        public static List<FiberType> GetValuesByMode(FiberMode fiberMode)
        {
            if (fiberMode != null)
                return Values.Where(a => a.Mode == fiberMode).ToList();

            return Values;
        }

        public bool IsSingleMode()
        {
            return Mode == FiberMode.SINGLEMODE;
        }

        public bool IsMultiMode()
        {
            return Mode == FiberMode.MULTIMODE;
        }

        #region Public Values

        public readonly string Id;
        public readonly string Text;
        public readonly FiberMode Mode;

        public static readonly FiberType SMF = new  FiberType("SMF", "SMF", FiberMode.SINGLEMODE);
        public static readonly FiberType OS1 = new FiberType("OS1", "OS1", FiberMode.SINGLEMODE);
        public static readonly FiberType OS2 = new FiberType("OS2", "OS2", FiberMode.SINGLEMODE);
        
        public static readonly FiberType MMF = new FiberType("MMF", "MMF", FiberMode.MULTIMODE);
        public static readonly FiberType OM1 = new FiberType("OM1", "OM1", FiberMode.MULTIMODE);
        public static readonly FiberType OM2 = new FiberType("OM2", "OM2", FiberMode.MULTIMODE);
        public static readonly FiberType OM3 = new FiberType("OM3", "OM3", FiberMode.MULTIMODE);
        public static readonly FiberType OM4 = new FiberType("OM4", "OM4", FiberMode.MULTIMODE);

        /// <summary>
        /// Static initializers run in declaration order, so these lists must stay below the
        /// instance fields or they would hold nulls.
        /// </summary>
        public static readonly List<FiberType> Values = new List<FiberType>
        {
            SMF, OS1, OS2,
            MMF, OM1, OM2, OM3, OM4
        };

        public static readonly List<FiberType> Values_MM = new List<FiberType>
        {
           MMF, OM1, OM2, OM3, OM4
        };

        public static readonly List<FiberType> Values_SM = new List<FiberType>
        {
           SMF, OS1, OS2  
        };

        #endregion

        public override string ToString()
        {
            return Text;
        }

        /// <summary>
        /// Returns null when no value has that id.
        /// </summary>
        public static FiberType ForId(string uid)
        {
            return Values.Find(x => x.Id == uid);
        }
    }
}
