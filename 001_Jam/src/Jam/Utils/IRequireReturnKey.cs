using System;

namespace Jam.Utils
{
    /// <summary>
    /// системный интерфейс, используется в нескольких контролах, проверяемых после 
    /// закрытия основного окна для адекватности события
    /// </summary>
    public interface IRequireReturnKey
    {
        /// <summary>
        /// after exiting the main window when this contol should now be returned control back
        /// </summary>
        event EventHandler KeyEnterNoMoreRequired;

        /// <summary>
        /// after exiting the main form when this contol should now be returned to control 
        /// back and the control has variables for entering a possible change of shortcut keys
        /// </summary>
        event EventHandler KeyEnterRequiredForInput;
    }
}
