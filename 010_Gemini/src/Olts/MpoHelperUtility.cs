/*
 * Converts between MPO channel numbers and fiber positions. With Base8 polarity, only eight of
 * twelve channels are used: channels 1 to 4 pair with fibers 1 to 4, and channels 9 to 12 pair
 * with fibers 5 to 8. Other polarities use all twelve, with channel equal to fiber.
 */
using System;
using System.Collections.Generic;

namespace Gemini.Olts
{
    public static class MpoHelperUtility
    {
        public const int FIBERSINMPO = 12;
        public const int FIBERSINMPOBASE8 = 8;
        private const int MAXFIBERS = 999;

        /// <summary>
        /// Base8 gives 8 and other polarities give 12, capped by fiberCount. The default of 999
        /// leaves the value uncapped, while a fiberCount of 6 yields 6.
        /// </summary>
        public static int GetFibersForPolarity(MPOPolarity mpoPolarity, int fiberCount = MAXFIBERS)
        {
            return Math.Min(mpoPolarity == MPOPolarity.Base8 ? FIBERSINMPOBASE8 : FIBERSINMPO, fiberCount);
        }

        /// <summary>
        /// Base8 yields 1, 2, 3, 4, 9, 10, 11, 12; other polarities yield 1 to 12.
        /// </summary>
        public static List<int> GetMpoChannelsForPolarity(MPOPolarity mpoPolarity)
        {
            var mpoPorts = new List<int>();
            for (int index = 1; index <= FIBERSINMPO; index++)
            {
                if (mpoPolarity == MPOPolarity.Base8 && index >= 5 && index <= 8)
                    continue;
                mpoPorts.Add(index);
            }
            return mpoPorts;
        }

        /// <summary>
        /// Base8 channel 10 gives fiber 6, while channels up to 8 pass through unchanged; for other
        /// polarities every channel passes through unchanged.
        /// </summary>
        public static int GetFiberCountBasedOnChannel(MPOPolarity polarity, int currentChannel)
        {
            if (polarity == MPOPolarity.Base8)
            {
                if (currentChannel > FIBERSINMPOBASE8)
                {
                    return currentChannel - 4;
                }
            }
            else
            {
                return currentChannel;
            }
            return currentChannel;
        }

        /// <summary>
        /// Inverse of GetFiberCountBasedOnChannel for Base8: fiber 6 gives channel 10, and fibers
        /// below 5 are unchanged.
        /// </summary>
        public static int GetChannelBasedOnFiberCount(MPOPolarity polarity, int currentFiber)
        {
            if (polarity == MPOPolarity.Base8)
            {
                if (currentFiber >= 5)
                {
                    return currentFiber + 4;
                }
            }
            else
            {
                return currentFiber;
            }
            return currentFiber;
        }
    }
}
