/*
 * Instantiates checker type T through its parameterless constructor and returns its availability
 * answer for stateData.
 */
using System;

namespace FormsHelper.Utils
{
  public static class FeatureAvailabilityCheckerExecutor
  {
    public static bool CheckFeatureAvailability<T>(object stateData = null) where T : IFeatureAvailabilityChecker
    {
      return (Activator.CreateInstance<T>()).IsFeatureAvailable(stateData);
    }
  }
}
