/*
 * Holds the App Center application identifier as a single public string constant.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace Bravodex.Classes
{
    public class AppCentreSupport
    {
        public const string AppID = "<your-appcenter-app-id>";
    }
}
