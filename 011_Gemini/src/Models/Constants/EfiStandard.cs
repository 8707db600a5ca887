/*
 * Lists the end-face inspection standards the app supports, each with a stored Id, a fixed display
 * name and a one-character code used by ForJasperId. Lookups by Id or by that code never return
 * null, because unknown values fall back to NONE. Only NONE gets translated text, through a
 * translator that is resolved once for the whole type.
 */
using System;
using CommonServiceLocator;
using System.Collections.Generic;
using Gemini.Shared;

namespace Gemini.Models.Constants
{
    public class EfiStandard
    {
        public static readonly EfiStandard NONE = new EfiStandard("None", "None", '0');
        public static readonly EfiStandard SMRL_45 = new EfiStandard("IEC_61300_3_35_PC_SM_RL_45", "IEC 61300-3-35 PC-SM-RL-45", '1');
        public static readonly EfiStandard SMAPC = new EfiStandard("IEC_61300_3_35_APC_SM", "IEC 61300-3-35 APC SM", '2');
        public static readonly EfiStandard SMRL_26 = new EfiStandard("IEC_61300_3_35_PC_SM_RL_26", "IEC 61300-3-35 PC-SM-RL-26", '3');
        public static readonly EfiStandard MMPC = new EfiStandard("IEC_61300_3_35_PC_MM", "IEC 61300-3-35 PC-MM", '4');
        public static readonly EfiStandard IMRL_610 = new EfiStandard("IPC_610_DC_16_1_1_2", "IPC 610-DC 16.1.1/2", '9');
        public static readonly EfiStandard ATT_SM = new EfiStandard("ATT_SM", "AT&T SM TP-76461", 'A');
        public static readonly EfiStandard ATT_MM = new EfiStandard("ATT_MM", "AT&T MM TP-76461", 'B');

        public static readonly List<EfiStandard> Values = new List<EfiStandard>
        {
            NONE,
            SMRL_45,
            SMAPC,
            SMRL_26,
            MMPC,
            IMRL_610,
            ATT_SM,
            ATT_MM
        };
        /// <summary>
        /// Static field initializers run in textual order, so this runs after all instances and
        /// Values exist. The service locator must be configured before EfiStandard is first used,
        /// because nothing here catches a failure.
        /// </summary>
        private static ITranslationService _translator = ServiceLocator.Current.GetInstance<ITranslationService>();

        public string Id { get; private set; }
        public string Text { get; private set; }
        public char JasperId { get; private set; }

        public static EfiStandard ForId(string id)
        {
            // Example: ForId("IEC_61300_3_35_APC_SM") gives SMAPC, while ForId(null) or an
            // unlisted Id gives NONE.
            return Values.Find(x => (x.Id == id)) ?? NONE;
        }

        public static EfiStandard ForJasperId(char jasperId)
        {
             // Example: 'A' gives ATT_SM, while '5' matches no code and gives NONE.
             return Values.Find(x => (x.JasperId == jasperId)) ?? NONE;
        }

        private EfiStandard(string id, string text, char jasperId)
        {
            this.Id = id;
            this.Text = text;
            this.JasperId = jasperId;
        }

        public override String ToString()
        {
            // NONE is the only standard whose name depends on the language. The others return
            // their fixed standard name.
            if (this == NONE)
            {
                return _translator.GetText(TranslationKeys.Key.TRANSLATION_NONE);
            }
            else
            {
                return Text;
            }
        }
    }
}
