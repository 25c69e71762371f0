namespace LormeRia.Resources
{
    using LormeRia.AppConfiguration;

    /// <summary>
    /// Texts shown by the windows; the links come from the appSettings HelpLink, FeedbackLink and
    /// CheckNewVersionLink.
    /// </summary>
    public static class Message
    {
        public const string WindowCaption = "LormeRia";

        public static string HelpLink
        {
            get { return AppConfig.GetAppSetting("HelpLink", ""); }
        }

        public static string FeedbackLink
        {
            get { return AppConfig.GetAppSetting("FeedbackLink", ""); }
        }

        public static string CheckNewVersionLink
        {
            get { return AppConfig.GetAppSetting("CheckNewVersionLink", ""); }
        }
    }
}
