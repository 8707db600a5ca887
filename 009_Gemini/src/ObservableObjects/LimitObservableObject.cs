/*
 * Copies a limit's id, name and loss threshold type into a plain object through FromLimit. The
 * limit passed in must not be null, since its members are read directly.
 */
using System;
using Gemini.Models;

namespace Gemini.ObservableObjects
{
    public class LimitObservableObject
    {
        public String Id { get; set; }

        public String Name { get; set; }

        public String LossThresholdType { get; set; }

        public static LimitObservableObject FromLimit(Limit limit)
        {
            var viewModel = new LimitObservableObject
            {
                Id = limit.Id,
                Name = limit.Name,
                LossThresholdType = limit.LossThresholdType,
            };

            return viewModel;
        }

    }
}
