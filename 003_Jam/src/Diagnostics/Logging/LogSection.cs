/*
 * Ties a named section to the shared Log.LogSection for the lifetime of an instance, meant for a
 * using block. The two-argument constructor also logs "Starting" and "Finishing" banner lines with
 * the description around the section.
 */
namespace Jam.Diagnostics.Logging
{
  public class LogSection : System.IDisposable
  {
    public LogSection(string pSectionName)
    {
      if (string.IsNullOrEmpty(pSectionName) != false)
      {
        throw new System.ArgumentNullException("pSectionName");
      }

      Log.LogSection = pSectionName;
    }

    public LogSection(string pSectionName, string pDescription)
    {
      if (string.IsNullOrEmpty(pSectionName) != false)
      {
        throw new System.ArgumentNullException("pSectionName");
      }

      if (string.IsNullOrEmpty(pDescription) != false)
      {
        throw new System.ArgumentNullException("pDescription");
      }

      Log.LogSection = pSectionName;
      Log.LogInfo("- Starting -------------------------------------------------------------------", pDescription);
      // The description is stored only here, so a section built with just a name logs no
      // "Finishing" line when it is disposed.
      this.sectionDescription = pDescription;
    }

    public void Dispose()
    {
      this.Dispose(true);
      System.GC.SuppressFinalize((object)this);
    }

    protected virtual void Dispose(bool pDisposing)
    {
      // Later Dispose calls return early, so the finishing line is logged and the section cleared
      // at most once.
      if (this.isDisposed == true)
      {
        return;
      }

      if (pDisposing != false)
      {
        if (string.IsNullOrEmpty(this.sectionDescription) == false)
        {
          Log.LogInfo("- Finishing ------------------------------------------------------------------", this.sectionDescription);
        }

        // Sets the shared section to null, not back to any name set before this one.
        Log.LogSection = null;
      }
      
      this.isDisposed = true;
    }

    private bool isDisposed = false;

    private readonly string sectionDescription;
  }
}
