/*
 * Represents one profile entry with a three-state checked flag, plus select and delete commands
 * that raise SelectProfile or DeleteProfile carrying the profile's fixed index.
 */
using Prism.Commands;
using Prism.Mvvm;
using System;

namespace Z790Lib.ViewModels.Mains
{
    class ProfileVM : BindableBase
    {
        #region -  Members  -
        private bool? _isProfileChecked;
        private int _index;
        #endregion

        #region -  Public Properties  -
        public DelegateCommand SelectProfileCommand { get; }

        public DelegateCommand DeleteProfileCommand { get; }


        public bool? IsProfileChecked
        {
            get { return _isProfileChecked; }
            set
            {
                SetProperty(ref _isProfileChecked, value);
            }
        }

        /// <summary>
        /// Set once by the constructor and passed with both events.
        /// </summary>
        public int Index => _index;
        #endregion

        #region -  Event  -
        public event EventHandler<int> SelectProfile;

        public event EventHandler<int> DeleteProfile;
        #endregion

        #region -  Constructor  -
        public ProfileVM(int index)
        {
            _index = index;

            SelectProfileCommand = new DelegateCommand(onSelectProfile);
            DeleteProfileCommand = new DelegateCommand(onDeleteProfile);
        }
        #endregion

        private void onSelectProfile()
        {
            SelectProfile?.Invoke(this, _index);
        }
        private void onDeleteProfile()
        {
            // The checked flag is cleared to null before listeners hear of the deletion.
            IsProfileChecked = null;
            DeleteProfile?.Invoke(this, _index);
        }
    }
}
