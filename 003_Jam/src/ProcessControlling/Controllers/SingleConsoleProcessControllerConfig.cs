namespace Jam.ProcessControlling.Controllers
{
    public class SingleConsoleProcessControllerConfig : SingleProcessControllerConfig
    {
        /// <summary>
        /// Regular expression checked against each output line; null means the first line marks the
        /// process ready.
        /// </summary>
        public string ReadySignal { get; set; }
    }
}
