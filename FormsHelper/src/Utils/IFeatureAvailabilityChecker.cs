/*
 * Contract answering whether a feature is available, optionally given state data.
 */
namespace FormsHelper.Utils
{
    public interface IFeatureAvailabilityChecker
    {
        bool IsFeatureAvailable(object stateData = null);
    }
}
