using Android.Content;

namespace Bravodex.Classes
{
    /// <summary>
    /// Achievement item object - Within Bravodex there used to be an achivement page 
    /// which gave fun facts about widest bridges, high rise buildings and flght lengths.
    /// We used to have distnace, velocity and acceleration
    /// 
    /// This is the handling class for the Achievement items
    /// </summary>
    public class AchievementItem
    {
        #region Public Variables
        /// <summary>
        /// The SI Value of the achievement
        /// </summary>
        public double Value;

        /// <summary>
        /// Resource ID of the title
        /// </summary>
        public int TitleResId;

        /// <summary>
        /// Resource ID of the message
        /// </summary>
        public int MsgCodeId;

        /// <summary>
        /// ImageId for the display image
        /// </summary>
        public int ImageId;

        /// <summary>
        /// URL for the achievmeent link
        /// </summary>
        public int WikiUrlId;

        /// <summary>
        /// Credit string - for Flickr.com mainly - the ppublishers credit
        /// </summary>
        public string Credit;        
        #endregion

        #region Public Methods

        /// <summary>
        /// Get the text for the achievement item, depending on the user settings. As the 
        /// achievements where measured originally in metric, convert them back to
        /// metric or imperial, as appropriate.
        /// </summary>
        /// <param name="context">Android Activity calling the achievement item</param>
        /// <returns>formatted achievement message</returns>
        public string GetText(Context context)
        {
            //Extract the resources as needed, 
            string s = context.Resources.GetString(this.MsgCodeId);
            string t = "";

            string t1 = context.Resources.GetString(this.TitleResId);
            // Every "%1" in the message is replaced by the title text, so a message resource
            // without "%1" never shows the title.
            string s1 = s.Replace("%1", t1);

            if (GlobalItems.S.MetricUnits)
            {
                // The 1000 cut-off is tested on the stored Value in both unit systems, not on the
                // converted figure. The number of decimals therefore follows the SI size only.
                if (this.Value < 1000)
                    t = ZalleVik.Units.MeterOneDecimal().ConvertPlainText(this.Value, true);
                else
                    t = ZalleVik.Units.MeterNoDecimals().ConvertPlainText(this.Value, true);
            }
            else if (this.Value < 1000)
                t = ZalleVik.Units.FeetOneDecimal().ConvertPlainText(this.Value, true);
            else
                t = ZalleVik.Units.FeetNoDecimals().ConvertPlainText(this.Value, true);

            // The result reads "<message> (<value>)." and the full stop is always added, so a
            // message resource that already ends in one shows two.
            return s1 + " (" + t + ").";
        }

        /// <summary>
        /// get the URL specified in strings.xml
        /// </summary>
        /// <param name="context">Android Activity using this object</param>
        /// <returns>String of the URL</returns>
        public string GetURL(Context context)
        {
            // WikiUrlId must be a string resource ID; an unknown ID makes GetString throw.
            return context.Resources.GetString(this.WikiUrlId);          
        }
        #endregion
    }
}
