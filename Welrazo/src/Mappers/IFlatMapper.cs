/*
 * Maps a source object to a destination type, with both types given as generic arguments at each
 * call.
 */
namespace Welrazo.Mappers
{
    public interface IFlatMapper
    {
        TDestination Map<TSource, TDestination>(TSource source);
    }
}
