/*
 * View model for one editable point of a fan curve: the point's X is shown as Temp, clamped to
 * 0–127, and its Y as Speed, clamped to 0–100. Temp and Speed are a working copy; UpdateNode
 * commits them into the stored point, and RestoreNode discards them. Selecting or deselecting a
 * node restores it, swaps its border brush and raises IsSelectedChanged with the node's index. The
 * first node, index 0, never has an editable temperature.
 */
using System;
using System.Windows;
using System.Windows.Media;

using SmartFan.UI.Models;

namespace SmartFan.UI.ViewModels
{
    /// <summary>
    /// Node for smartfan
    /// </summary>
    public class NodeVM : MyBindableBase
    {
        #region Private members

        private Point _node;
        private string _indexStr;
        private bool _isSelected;
        private int _temp;
        private int _speed;

        #endregion

        #region Public events

        /// <summary>
        /// Raised with the node's Index whenever IsSelected actually changes, after pending edits
        /// have been dropped.
        /// </summary>
        public event EventHandler<int> IsSelectedChanged;

        #endregion

        #region Public properties

        public Point Node
        {
            get { return _node; }
            set
            {
                // Only a different point refreshes Temp and Speed, which truncate the doubles and
                // then clamp, so (130.7, 55.2) shows as Temp 127 and Speed 55 while the stored
                // point keeps 130.7.
                if (_node != value)
                {
                    _node = value;
                    Temp = (int)_node.X;
                    Speed = (int)_node.Y;
                }
            }
        }

        public int Index { get; private set; }

        public string IndexStr
        {
            get { return _indexStr; }
            set { SetProperty(ref _indexStr, value); }
        }

        private SolidColorBrush _selectBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xFF, 0xFF, 0x00));
        private SolidColorBrush _normalBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x80, 0x80, 0x80));

        /// <summary>
        /// BorderBrush
        /// </summary>
        public SolidColorBrush BorderBrush { get; private set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (SetProperty(ref _isSelected, value))
                {
                    BorderBrush = _isSelected ? _selectBrush : _normalBrush;
                    // BorderBrush has a private setter with no notification of its own, so the
                    // change is announced by name here.
                    this.RaisePropertyChanged("BorderBrush");

                    // Dropping unsaved Temp and Speed edits on every selection change keeps a
                    // deselected node showing its committed point.
                    RestoreNode();

                    if (IsSelectedChanged != null)
                    {
                        IsSelectedChanged(this, Index);
                    }
                }
            }
        }

        private bool _isEnabled = true;
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (SetProperty(ref _isEnabled, value))
                {
                    // Disabling also turns off temperature editing, but enabling never makes node
                    // 0's temperature editable.
                    this.IsTempEnabled = (Index == 0) ? false : _isEnabled;
                    this.RaisePropertyChanged("IsTempEnabled");
                }
            }
        }

        #endregion

        public NodeVM(Point node, int index)
        {
            // Starts with the grey brush, matching IsSelected's default of false.
            this.BorderBrush = _normalBrush;

            this.Node = node;
            this.Index = index;
            // Labels are one-based, so index 0 shows as P1.
            this.IndexStr = "P" + (index + 1).ToString();

            this.IsTempEnabled = (index == 0) ? false : true;
        }

        /// <summary>
        /// Commits the working copy into the point without going through the Node setter, so
        /// nothing is raised. Temp and Speed are already clamped, so the stored point stays within
        /// 0–127 by 0–100.
        /// </summary>
        public void UpdateNode()
        {
            _node.X = (double)_temp;
            _node.Y = (double)_speed;
        }

        /// <summary>
        /// Reloads Temp and Speed from the stored point, discarding edits made since the last
        /// UpdateNode.
        /// </summary>
        public void RestoreNode()
        {
            Temp = (int)_node.X;
            Speed = (int)_node.Y;
        }

        /// <summary>
        /// IsTempEnabled
        /// </summary>
        public bool IsTempEnabled { get; private set; }

        /// <summary>
        /// TempMin
        /// </summary>
        public int TempMin
        {
            get { return (0); }
        }

        /// <summary>
        /// TempMax
        /// </summary>
        public int TempMax
        {
            get { return (127); }
        }

        /// <summary>
        /// Clamps to the inclusive TempMin..TempMax range, so -5 becomes 0 and 200 becomes 127.
        /// </summary>
        private int correctTemp(int value)
        {
            int correctValue = value;
            if (value < TempMin)
            {
                correctValue = TempMin;
            }
            else if (value > TempMax)
            {
                correctValue = TempMax;
            }

            return correctValue;
        }

        /// <summary>
        /// Temp
        /// </summary>
        public int Temp
        {
            get { return _temp; }
            set
            {
                // Clamping happens before SetProperty, so an out-of-range input that clamps to the
                // current value changes nothing.
                int correctValue = correctTemp(value);

                SetProperty(ref _temp, correctValue);
            }
        }

        /// <summary>
        /// SpeedMin
        /// </summary>
        public int SpeedMin
        {
            get { return (0); }
        }

        /// <summary>
        /// SpeedMax
        /// </summary>
        public int SpeedMax
        {
            get { return (100); }
        }

        /// <summary>
        /// Same clamp for speed: -3 becomes 0 and 120 becomes 100.
        /// </summary>
        private int correctSpeed(int value)
        {
            int correctValue = value;
            if (value < SpeedMin)
            {
                correctValue = SpeedMin;
            }
            else if (value > SpeedMax)
            {
                correctValue = SpeedMax;
            }

            return correctValue;
        }

        /// <summary>
        /// Speed
        /// </summary>
        public int Speed
        {
            get { return _speed; }
            set
            {
                int correctValue = correctSpeed(value);

                SetProperty(ref _speed, correctValue);
            }
        }
    }
}
