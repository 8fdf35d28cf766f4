/*
 * Lists period granularities from the coarsest, Year at 0, to the finest, Minute at 4.
 */
namespace Welrazo.Enums
{
    public enum DateTimePeriodResolution
    {
        Year,
        Month,
        Day,
        Hour,
        Minute
    }
}
