/*
 * Supplies TurboAtdData as the data type for the shared ATD service base, passing the serializer,
 * mapper and repository service straight to the base constructor.
 */
using System.Xml.Serialization;
using AtdSerializer;
using Gemini.Models;
using LANLADOR.Foundation.Common;
using LANLADOR.Foundation.Mapper;
using Gemini.Shared;

using ATDDataModel = AtdSerializer.Model;

namespace Gemini.Shared
{
    public class TurboAtdService : AtdServiceBase<TurboAtdData>, ITurboAtdService
    {
        public TurboAtdService(IAtdSerializer serializer, IMapper mapper, ITurboAtdRepoService repoService) :
            base(serializer, mapper, repoService)
        {
        }
    }
}
