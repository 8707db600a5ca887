using System.Linq;
using System.Collections.Generic;
using Gemini.Olts;
using Gemini.Resx;
using Gemini.Shared;

namespace Gemini.ExtensionMethods
{
    public static class OLTSEngineListExtensionMethod
    {
		/// <summary>
		/// True only when the list has at least one single-mode and one multimode engine; null or
		/// empty gives false.
		/// </summary>
		public static bool HasBothSMAndMM(this IList<OLTSEngine> engines)
        {
            if (engines.IsNullOrEmpty()) 
                return false;

            bool hasSM = engines.Any(engine => engine.ModeType == EngineModeType.SINGLEMODE);
            bool hasMM = engines.Any(engine => engine.ModeType == EngineModeType.MULTIMODE);

            return hasSM && hasMM;
        }

		public static bool IsDCQ(this IList<OLTSEngine> engines)
		{
			return HasBothSMAndMM(engines);
		}

		/// <summary>
		/// Needs multimode engines on both OA1 and OA4; one of them alone is not enough.
		/// </summary>
		public static bool IsMM(this IList<OLTSEngine> engines)
		{
			if (engines.IsNullOrEmpty())
				return false;

            //Explicitly look at OA1-MM and OA4-MM
            bool hasOA1_MM = engines.Any(e => e.Port == PhysicalPorts.Left
                                              && e.ModeType == EngineModeType.MULTIMODE);
			bool hasOA4_MM = engines.Any(e => e.Port == PhysicalPorts.Right
											  && e.ModeType == EngineModeType.MULTIMODE);

            return hasOA1_MM && hasOA4_MM;
        }

		public static bool IsSM(this IList<OLTSEngine> engines)
		{
			if (engines.IsNullOrEmpty())
				return false;

			//Explicitly look at OA1-SM and OA4-SM
			bool hasOA1_SM = engines.Any(e => e.Port == PhysicalPorts.Left
											  && e.ModeType == EngineModeType.SINGLEMODE);
			bool hasOA4_SM = engines.Any(e => e.Port == PhysicalPorts.Right
											  && e.ModeType == EngineModeType.SINGLEMODE);

			return hasOA1_SM && hasOA4_SM;
        }

		/// <summary>
		/// Order matters: a mixed list counts as DCQ before it is checked for MM or SM.
		/// </summary>
		public static int GetRogueResourceId(this IList<OLTSEngine> engines)
		{
			if (engines.IsDCQ())
				return Resource.Drawable.ic_rogue_launch_dcq;

			if (engines.IsMM())
				return Resource.Drawable.ic_rogue_launch_mm;
			
            if (engines.IsSM())
				return Resource.Drawable.ic_rogue_launch_sm;

			return Resource.Drawable.ic_rogue_launch_default;
       }
    }
}
