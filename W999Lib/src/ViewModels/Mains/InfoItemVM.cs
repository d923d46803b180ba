/*
 * Holds one label and its text for a readout row. The text raises a change notification only when
 * it differs, so rows rewritten unchanged every second cause no binding updates.
 */
using Prism.Mvvm;

namespace W999Lib.ViewModels.Mains
{
    class InfoItemVM : BindableBase
    {
        public InfoItemVM(string name, string info)
        {
            Name = name;
            Info = info;
        }

        public string Name { get; private set; }

        private string _info = "";
        public string Info
        {
            get => _info;
            set
            {
                if(_info != value)
                {
                    SetProperty(ref _info, value);
                }
            }
        }
    }
}
