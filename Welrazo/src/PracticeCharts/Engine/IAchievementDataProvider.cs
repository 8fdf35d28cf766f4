/*
 * Resolves an achievement key to its display name, its description and a Xamarin.Forms
 * FileImageSource image.
 */
using Xamarin.Forms;

namespace Welrazo.PracticeCharts.Engine
{
    public interface IAchievementDataProvider
    {
        string GetAchievementName(string achievementKey);
        string GetAchievementDescription(string achievementKey);
        FileImageSource GetAchievementImage(string achievementKey);
    }
}
