namespace Jam.ErrorReporting
{
  using System.Collections.Generic;

  /// <summary>
  /// Returns additional information (name and value) that is added to every error report. Set on
  /// <see cref="ErrorReport.AdditionalInformationCallback"/>; a null result counts as no information.
  /// </summary>
  /// <returns>The additional information of the application.</returns>
  public delegate IDictionary<string, string> ErrorReportAdditionalInformationCallback();
}
