/*
 * Extends INotifyPropertyChanged with DoPropertyChanged, so other code can ask the object to raise
 * a change for the property named in pPropertyName.
 */
using System.ComponentModel;

namespace Jam.ComponentModel
{
    public interface INotifyPropertyChangedInvoke : INotifyPropertyChanged
    {
        #region public methods

        void DoPropertyChanged(string pPropertyName);

        #endregion
    }
}
