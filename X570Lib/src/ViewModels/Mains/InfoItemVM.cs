/*
 * Holds a fixed name and an editable info string for binding; Info raises change notification only
 * when the new text differs from the stored text.
 */
using Prism.Mvvm;

namespace X570Lib.ViewModels.Mains
{
    class InfoItemVM : BindableBase
    {
        private string _info = "";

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
