/*
 * Object mapping: IMap converts one source type to a target type; IMapper does so for any type
 * pair.
 */
namespace LANLADOR.Foundation.Mapper
{
    public interface IMap<To, From>
    {
        To Map(From from);
    }

    public interface IMapper
    {
        To Convert<To, From>(From from);
    }
}
