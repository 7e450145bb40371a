/*
 * Startup settings for a multi-process controller; the strings stay null and the flag false until
 * the caller sets them.
 */
namespace Jam.ProcessControlling.Controllers
{
    
    public class MultiProcessControllerStartupConfig
    {
        public string ProcessControllerId { get; set; }
        public string ProcessFileName { get; set; }
        public string ProcessFileFolder { get; set; }
        public bool StopOnUnhandledException { get; set; }
    }
}
