namespace Jam.Configuration
{
   /// <summary>
   /// The XPath expressions of the settings files written by the XML settings providers.
   /// </summary>
   internal static class ConstantStrings
   {
      /// <summary>The root element that holds the settings.</summary>
      public const string C_SETTING_SECTION_XPATH = "/Settings";

      /// <summary>The prefix of a setting's element; the setting's name follows it.</summary>
      public const string C_SETTING_MEMBER_XPATH = "/Settings/";
   }
}
