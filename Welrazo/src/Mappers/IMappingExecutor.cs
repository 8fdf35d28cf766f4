/*
 * Maps between a source type and a destination type that are fixed per implementation, unlike
 * IFlatMapper's per-call generics.
 */
namespace Welrazo.Mappers
{
    public interface IMappingExecutor<TSource, TDestination>
    {
        TDestination Map(TSource source);
    }
}
