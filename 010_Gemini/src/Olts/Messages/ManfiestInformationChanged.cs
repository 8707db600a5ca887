/*
 * MvvmLight messenger message carrying a list of FoundationManifest. Manifests has a private
 * setter, so only the list constructor fills it and the parameterless one leaves it null.
 */
using System.Collections.Generic;
using LANLADOR.Foundation.Common;
using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Olts.Messages
{
    public class ManfiestInformationChanged : MessageBase
    {
        public List<FoundationManifest> Manifests {get;private set;}

        public ManfiestInformationChanged(){}

        public ManfiestInformationChanged(List<FoundationManifest> manifests)
        {
            Manifests = manifests;
        }
    }
}
