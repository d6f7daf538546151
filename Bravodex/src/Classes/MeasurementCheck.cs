/*
 * Turns a numeric measurement check code into a localized title and message for display.
 * GetWarningTitle sorts codes into success, warning and error groups, and GetWarningText builds
 * the message by joining string resources with single spaces. The two methods classify codes
 * separately, so a code's title and text come from different lists and can disagree.
 */
using System;
using Android.Content;


namespace Bravodex.Classes
{
    static class MeasurementCheck
    {
        #region Helpers

        public static string GetWarningTitle(Context context, int code)
        {
            // Success covers -1 and 1 to 5, warning covers 100 to 110 and the seven listed 7xx
            // codes, and any other code, such as 0 or 200, gets the error title.
            if ((code == -1) || ((code >= 1) && (code <= 5)))
                return context.GetString(Resource.String.success);
            if ((code >= 100) && (code <= 110))
                return context.GetString(Resource.String.warning);
            if ((code == 700) || (code == 710) || (code == 720) || (code == 721) || (code == 722) || (code == 730) || (code == 731))
                return context.GetString(Resource.String.warning);

            return context.GetString(Resource.String.error);
        }

        public static string GetWarningText(Context context, int code)
        {
            string s = "";
            
            switch (code)
            {
                case -1: 
                    s = "Todo!";
                    break;
                // Codes 1, 2 and 5 share pieces: 1 and 2 differ only in the final "looking up" or
                // "looking down" string, and 5 drops the first part.
                case 1: 
                    s = context.GetString(Resource.String.tooperpendicular) + " " + context.GetString(Resource.String.motion) + " " + context.GetString(Resource.String.lookingdeviceup);
                    break;
                case 2: 
                    s = context.GetString(Resource.String.tooperpendicular) + " " + context.GetString(Resource.String.motion) + " " + context.GetString(Resource.String.lookingdevicedown);
                    break;
                case 3: 
                    s = context.GetString(Resource.String.motion) + " " + context.GetString(Resource.String.speed);
                    break;
                case 4: 
                    s = context.GetString(Resource.String.motion) + " " + context.GetString(Resource.String.stopmoving);
                    break;
                case 5:
                    s = context.GetString(Resource.String.motion) + " " + context.GetString(Resource.String.lookingdevicedown);
                    break;
                case 100:
                    s = context.GetString(Resource.String.checkwarning1);
                    break;
                case 101:
                case 102:
                    s = context.GetString(Resource.String.checkwarning2);
                    break;
                case 103:
                    s = context.GetString(Resource.String.checkwarning3);
                    break;
				case 106:
				case 107:
				case 108:
				case 109:
				case 110:
				case 731: 
                    // %1 is replaced with "8" when FlagUseBLE is set and with "4" otherwise; code
                    // 731 shares this text with codes 106 to 110.
                    s = context.GetString(Resource.String.gyromoremovement).Replace("%1", GlobalItems.S.FlagUseBLE ? "8" : "4");
                    break;
				case 710:
					s = context.GetString(Resource.String.cantmeasureangle) + " " + context.GetString(Resource.String.keepphonelevel);
					break;
				case 720:
					s = context.GetString(Resource.String.checkwarning1) + " " + context.GetString(Resource.String.keepphonelevel);
					break;
				case 721:
					s = context.GetString(Resource.String.checkwarning2) + " " + context.GetString(Resource.String.keepphonelevel);
					break;
				case 722:
					s = context.GetString(Resource.String.checkwarning3) + " " + context.GetString(Resource.String.keepphonelevel);
					break;
                // Codes with no case, including 104, 105, 700 and 730, which do get the warning
                // title, show the unknown-error text.
                default: 
                    s = context.GetString(Resource.String.unknownerror);
                    break;
            }

            return s;
        }

        #endregion
    }

}
