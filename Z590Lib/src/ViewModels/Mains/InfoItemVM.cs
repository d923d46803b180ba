/*
 * Holds a fixed name and a text value for display. Info raises Prism's change notification through
 * SetProperty, and only when the new text differs from the stored one.
 */
using Prism.Mvvm;

namespace Z590Lib.ViewModels.Mains
{
    class InfoItemVM : BindableBase
    {
        string _info = "";

        // Constructor
        public InfoItemVM(string name, string info)
        {
            Name = name;
            Info = info;
        }

        public string Name { get; private set; }
        public string Info
        {
            get { return _info; }
            set
            {
                if (_info != value)
                {
                    SetProperty(ref _info, value);
                }
            }
        }
    }
}
