/*
 * Backs the settings for one fan, named by PropertyName. It reads that fan's source, mode,
 * tolerance, steps, control mode and nodes from an IFanControl, and writes each change straight
 * back. It also keeps a list of NodeVM rows and an attached FanCurveViewModel in step. The
 * constructor fills the choice lists, loads the state, and starts a 200 ms timer that feeds live
 * temperature and PWM to the curve. Node edits from the list or the curve both pass through
 * UpdateNode, which keeps node order, stores the nodes and reloads the curve. Apply copies the
 * settings to other checked fans and calls ApplyToFlash, while DoCancel calls Apply on the
 * FanModel built at start.
 */
using ELeetX.Core.Enums;
using ELeetX.Core.ViewModels;
using SmartFan.UI.Interfaces;
using SmartFan.UI.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace SmartFan.UI.ViewModels
{
    public class FanSetupViewModel : MyBindableBase
    {
        #region Private Fields

        PropertyNameEnum _propertyName;
        IFanControl _fanControl;
        /// <summary>
        /// Built in initialUI before any setting is changed here. DoCancel calls its Apply.
        /// </summary>
        FanModel _oriFanModel;
        DispatcherTimer _timer;

        int _tempMonitor = 0;

        PropertyNameEnum _fanSource;
        string _fanSourceName;
        bool _isAdvanced;
        int _controlMode;
        /// <summary>
        /// Null until FanCurve is assigned. updateControlUI and timerTick check for that.
        /// </summary>
        FanCurveViewModel _fanCurve;

        int _tolerance;
        int _stepUp;
        int _stepDown;

        int _fanMode;       //Does not need to save.

        #endregion

        #region Public Props

        public PropertyNameEnum PropertyName { get { return _propertyName; } set { SetProperty(ref _propertyName, value); } }

        String _fanSpeed = "0";
        public ObservableCollection<NodeVM> NodeItems { get; set; } = new ObservableCollection<NodeVM>();

        /// <summary>
        /// Row index shared by the list and the curve selection, where -1 means none.
        /// </summary>
        int _selectedIndex = -1;
        public ObservableCollection<string> ToleranceItems { get; set; } = new ObservableCollection<string>();
        public ObservableCollection<string> StepItems { get; set; } = new ObservableCollection<string>();

        public ObservableCollection<FanCheckVM> FanCheckItems { get; set; } = new ObservableCollection<FanCheckVM>();
        #endregion

        #region Public Methods
        public FanSetupViewModel(IFanControl fanControl, PropertyNameEnum propertyName)
        {
            _fanControl = fanControl;
            PropertyName = propertyName;

            SourceItems = new ObservableCollection<ComboBoxItem<PropertyNameEnum>>();
            foreach (PropertyNameEnum item in _fanControl.FanSourceNames)
            {
                SourceItems.Add(new ComboBoxItem<PropertyNameEnum>(Common.GetTempMonitorName(item), item, true));
            }
            ControlItems = new ObservableCollection<ComboBoxItem<int>>() { new ComboBoxItem<int>("Standard", 0), new ComboBoxItem<int>("Advanced", 1) };
            ModeItems = new ObservableCollection<ComboBoxItem<int>>() { new ComboBoxItem<int>("Auto", 0), new ComboBoxItem<int>("DC", 1), new ComboBoxItem<int>("PWM", 2) };

            // Six entries each: tolerance 0 to 5 and "Level 0" to "Level 5".
            for (int i = 0; i < 6; i++)
            {
                ToleranceItems.Add(i.ToString());
                StepItems.Add("Level " + i.ToString());
            }


            // No curve is attached yet, so the updateControlUI call inside returns at once. The
            // FanCurve setter runs it again later.
            initialUI();

            _timer = new DispatcherTimer();
            // Polls the fan source temperature and current PWM every 200 ms. Apply and DoCancel
            // stop it.
            _timer.Interval = TimeSpan.FromMilliseconds(200);
            _timer.Tick += timerTick;
            _timer.Start();
        }
        #endregion

        #region Initial UI 
        private void initialUI()
        {
            // Created before restoreUI, whose setters write values back to IFanControl.
            _oriFanModel = new FanModel(_propertyName, _fanControl);
            IsFanModeSupported = _oriFanModel.IsFanModeSupported;
            RaisePropertyChanged("IsFanModeSupported");

            // Rows must exist before restoreUI fills their Node values by index.
            createNodeItems();
            createFanCheckItems();
            restoreUI();
            updateControlUI();
        }

        /// <summary>
        /// Rows from StandardNodeCount onward are enabled only in Advanced mode. NodesMax is set
        /// before Nodes because the Nodes setter trims to the limit in force. If StandardNodeCount
        /// is 3 and GetNodes returns 5 points, the curve keeps the first 3. The copy into a new
        /// list means that trim never touches IFanControl's array.
        /// </summary>
        private void updateControlUI()
        {
            if (_fanCurve == null)
                return;

            IsAdvanced = (_controlMode == 1);
            int nodesMax = IsAdvanced ? _fanControl.AdvancedNodeCount : _fanControl.StandardNodeCount;

            for (int i = _fanControl.StandardNodeCount; i < NodeItems.Count; i++)
                NodeItems[i].IsEnabled = IsAdvanced;

            _fanCurve.NodesMax = nodesMax;
            _fanCurve.Nodes = new List<Point>(_fanControl.GetNodes(_propertyName));
        }

        /// <summary>
        /// Pulls every setting from IFanControl. The FanSource, FanMode, Tolerance and step setters
        /// write to IFanControl on change, so the values just read are written back unchanged.
        /// _controlMode is set on the field, so neither SetSmartAdvanced nor updateControlUI runs
        /// here. Callers run updateControlUI afterwards.
        /// </summary>
        private void restoreUI()
        {
            FanSource = _fanControl.GetFanSource(_propertyName);

            if (IsFanModeSupported)
                FanMode = _fanControl.GetFanMode(_propertyName);
            Tolerance = _fanControl.GetTolerance(_propertyName);
            StepUp = _fanControl.GetStepUp(_propertyName);
            StepDown = _fanControl.GetStepDown(_propertyName);

            _controlMode = (_fanControl.GetSmartAdvanced(_propertyName) ? 1 : 0);
            RaisePropertyChanged("ControlMode");

            Point[] nodes = _fanControl.GetNodes(_propertyName);
            // Assumes NodeItems has at least as many rows as GetNodes returns. createNodeItems
            // built them from the same call.
            for (int i = 0; i < nodes.Length; i++)
                NodeItems[i].Node = nodes[i];
        }

        private void timerTick(object sender, EventArgs e)
        {
            // Reads the monitor of the currently chosen source. After a FanSource change the next
            // tick follows the new source.
            int t = _fanControl.GetFanSourceMonitor(_fanSource);
            int p = _fanControl.GetCurFanPWM(_propertyName);
            TempMonitor = t;

            // The curve gets the readings only once attached. Its own checks skip redrawing
            // unchanged values.
            if (_fanCurve != null)
            {
                _fanCurve.TempMonitor = t;
                _fanCurve.CurFanPWM = p;
            }
        }
        #endregion

        #region Control Source event

        public String FanSpeed { get { return _fanSpeed; }
            set
            {
                // SetProperty has already stored the value. The change is forwarded to the curve's
                // speed text.
                if (SetProperty(ref _fanSpeed, value))
                {
                    _fanSpeed = value;
                    if (_fanCurve != null)
                        _fanCurve.FanSpeed = _fanSpeed;
                }
            }
        }
        public int TempMonitor { get { return _tempMonitor; } set { SetProperty(ref _tempMonitor, value); } }
        public ObservableCollection<ComboBoxItem<PropertyNameEnum>> SourceItems { get; set; }
        public PropertyNameEnum FanSource
        {
            get { return _fanSource; }
            set
            {
                // The new source is written to IFanControl at once and its display name is
                // refreshed. The curve's FanSourceName is set only when FanCurve is assigned.
                if (SetProperty(ref _fanSource, value))
                {
                    if (_fanControl != null)
                        _fanControl.SetFanSource(_propertyName, _fanSource);

                    FanSourceName = Common.GetTempMonitorName(_fanSource);
                }
            }
        }

        public String FanSourceName { get { return _fanSourceName; } set { SetProperty(ref _fanSourceName, value); } }

        public bool IsAdvanced { get { return _isAdvanced; } set { SetProperty(ref _isAdvanced, value); } }
        public ObservableCollection<ComboBoxItem<int>> ControlItems { get; set; }

        public int ControlMode
        {
            get { return _controlMode; }
            set
            {
                if (_controlMode != value)
                {
                    if (SetProperty(ref _controlMode, value))
                    {
                        // Switching stores the Advanced flag in IFanControl, then reloads the node
                        // limit and nodes into the curve.
                        _fanControl.SetSmartAdvanced(_propertyName, (_controlMode == 1));
                        updateControlUI();
                    }
                }
            }
        }

        #endregion

        #region Curve Control
        /// <summary>
        /// Creates one row per stored node and gives each row its index. That index is the int
        /// passed to Node_IsSelectedChanged.
        /// </summary>
        private void createNodeItems()
        {
            Point[] nodes = _fanControl.GetNodes(_propertyName);
            for (int i = 0; i < nodes.Length; i++)
            {
                NodeVM vm = new NodeVM(nodes[i], i);
                vm.IsSelectedChanged += Node_IsSelectedChanged;
                NodeItems.Add(vm);
            }
        }

        /// <summary>
        /// A row selected or deselected in the list highlights or clears the matching curve node
        /// through SetSelectedIndex. That call raises no curve events, so nothing echoes back
        /// through Curve_SelectedIndexChanged. Rows past the curve's NodesMax are ignored, and
        /// _fanCurve must already be set.
        /// </summary>
        private void Node_IsSelectedChanged(object sender, int e)
        {
            if (e < _fanCurve.NodesMax)
            {
                _selectedIndex = e;
                _fanCurve.SetSelectedIndex(NodeItems[e].IsSelected ? e : -1);
            }
        }

        //isFromCurve means the change of node is from curve.
        public void UpdateNode(int index, bool isFromCurve = false)
        {
            // Keeps temperatures and speeds non-decreasing across nodes by pulling neighbours to
            // the edited value. It then saves the nodes that changed and reloads the curve.
            if (index < 0 || index >= NodeItems.Count)
                return;

            // A list edit is committed on its row first. An edit from the curve has already set
            // Node, so this step is skipped.
            if (!isFromCurve)
                NodeItems[index].UpdateNode();

            Point[] nodes = _fanControl.GetNodes(_propertyName);
            NodeVM curVM = NodeItems[index];
            // Change is judged against the node stored in IFanControl, so only the axis that moved
            // drives the fix-up below.
            bool isCurNodeTempChanged = (curVM.Temp != nodes[index].X);
            bool isCurNodeSpeedChanged = (curVM.Speed != nodes[index].Y);

            for (int i = 0; i < NodeItems.Count; i++)
            {
                if (isCurNodeTempChanged)
                {
                    // Earlier nodes above the new temperature and later nodes below it take that
                    // temperature. Temperatures 20, 40, 60 with node 1 set to 70 become 20, 70,
                    // 70.
                    if (i < index && NodeItems[i].Temp > curVM.Temp
                        || i > index && NodeItems[i].Temp < curVM.Temp)
                    {
                        NodeItems[i].Temp = curVM.Temp;
                        NodeItems[i].UpdateNode();
                    }
                }
                if (isCurNodeSpeedChanged)
                {
                    // The same rule applies to speed. Speeds 30, 50, 80 with node 2 set to 40
                    // become 30, 40, 40.
                    if (i < index && NodeItems[i].Speed > curVM.Speed
                        || i > index && NodeItems[i].Speed < curVM.Speed)
                    {
                        NodeItems[i].Speed = curVM.Speed;
                        NodeItems[i].UpdateNode();
                    }
                }
            }

            // Only nodes that differ from the stored ones are written, with one SetNode per
            // changed index.
            for (int i = 0; i < nodes.Length; ++i)
            {
                if (nodes[i] != NodeItems[i].Node)
                    _fanControl.SetNode(_propertyName, i, NodeItems[i].Node);
            }

            updateCurve();
        }


        /// <summary>
        /// Copies the stored array into a new list, since the Nodes setter keeps and trims the list
        /// it is given. Needs an attached curve.
        /// </summary>
        private void updateCurve()
        {
            Point[] nodes = _fanControl.GetNodes(_propertyName);
            _fanCurve.Nodes = new List<Point>(nodes);
        }

        public FanCurveViewModel FanCurve
        {
            get { return _fanCurve; }
            set
            {
                // Attaching a curve loads its node limit and nodes, copies the speed text and
                // source name, and subscribes to its events. The handlers link curve clicks and
                // drags back to the rows.
                if (_fanCurve != value)
                {
                    _fanCurve = value;
                    updateControlUI();

                    _fanCurve.FanSpeed = _fanSpeed;
                    _fanCurve.FanSourceName = Common.GetTempMonitorName(_fanSource);
                    _fanCurve.IsCurveEnableChanged += Curve_IsCurveEnableChanged;
                    _fanCurve.SelectedIndexChanged += Curve_SelectedIndexChanged;
                    _fanCurve.SelectedNodeChanged += Curve_SelectedNodeChanged;
                }
            }
        }

        private void Curve_IsCurveEnableChanged(object sender, bool e)
        {
            // When the curve is enabled again, the selected row's RestoreNode is called.
            if (e)
            {
                if (_selectedIndex != -1)
                    NodeItems[_selectedIndex].RestoreNode();
            }
        }

        /// <summary>
        /// Mirrors the curve selection into the rows. The old row is deselected first, then the new
        /// one is selected. An index of -1 or one out of range leaves no row selected.
        /// </summary>
        private void Curve_SelectedIndexChanged(object sender, int e)
        {
            if (_selectedIndex >= 0)
                NodeItems[_selectedIndex].IsSelected = false;
            if (e >= 0 && e < NodeItems.Count)
            {
                _selectedIndex = e;
                NodeItems[_selectedIndex].IsSelected = true;
            }
            else
                _selectedIndex = -1;
        }

        /// <summary>
        /// A drag or nudge on the curve ends here. The row takes the new node, and UpdateNode saves
        /// it and reassigns the curve's Nodes, which is how the curve's own _nodes change.
        /// </summary>
        private void Curve_SelectedNodeChanged(object sender, Point e)
        {
            if (_selectedIndex >= 0 && _selectedIndex < NodeItems.Count)
            {
                NodeItems[_selectedIndex].Node = e;
                UpdateNode(_selectedIndex, true);
            }
        }

        #endregion

        #region Control Smart


        public int Tolerance
        {
            get { return _tolerance; }
            set
            {
                // Each of these setters writes to IFanControl only when the value actually
                // changes.
                if (SetProperty(ref _tolerance, value))
                    if (_fanControl != null)
                        _fanControl.SetTolerance(_propertyName, _tolerance);
            }
        }
        public int StepUp
        {
            get { return _stepUp; }
            set { if (SetProperty(ref _stepUp, value))
                    if (_fanControl != null)
                        _fanControl.SetStepUp(_propertyName, _stepUp);
            }
        }
        public int StepDown
        {
            get { return _stepDown; }
            set { if (SetProperty(ref _stepDown, value))
                    if (_fanControl != null)
                        _fanControl.SetStepDown(_propertyName, _stepDown);
            }
        }
        #endregion

        #region Control Fan

        public bool IsFanModeSupported { get; private set; }
        public ObservableCollection<ComboBoxItem<int>> ModeItems { get; set; }

        public int FanMode
        {
            get { return _fanMode; }
            set { if (SetProperty(ref _fanMode, value))
                    if (_fanControl != null)
                        _fanControl.SetFanMode(_propertyName, _fanMode);
            }
        }

        #endregion

        #region Control Apply


        /// <summary>
        /// This fan's own entry is checked and disabled. applyCheckedFans skips it, because its
        /// settings are already in IFanControl.
        /// </summary>
        private void createFanCheckItems()
        {
            PropertyNameEnum[] fans = _fanControl.Fans;
            foreach (PropertyNameEnum fan in fans)
            {
                FanCheckVM vm = new FanCheckVM(fan);
                vm.IsChecked = (fan == _propertyName);
                vm.IsEnabled = (fan != _propertyName);
                FanCheckItems.Add(vm);
            }
        }

        bool _isShowApplyTo = false;
        public bool IsShowApplyTo { get { return _isShowApplyTo; } set { SetProperty(ref _isShowApplyTo, value); } }
        public void ShowApplyTo() { IsShowApplyTo = !_isShowApplyTo; }
        /// <summary>
        /// Loads the defaults into IFanControl, then rereads them into the properties and the
        /// curve.
        /// </summary>
        public void Default() {
            _fanControl.LoadDefault(_propertyName);
            restoreUI();
            updateControlUI();
        }
        /// <summary>
        /// Stops and detaches the timer before calling Apply on the FanModel built at start.
        /// </summary>
        public void DoCancel()
        {
            _timer.Stop();
            _timer.Tick -= timerTick;
            _oriFanModel.Apply();
        }

        /// <summary>
        /// Stops polling, copies the settings to the other checked fans, and then calls
        /// ApplyToFlash.
        /// </summary>
        public void Apply()
        {
            _timer.Stop();
            _timer.Tick -= timerTick;
            applyCheckedFans();

            _fanControl.ApplyToFlash();
        }
        /// <summary>
        /// For each checked fan other than this one, copies the mode (only when modes are supported
        /// and the fan isn't PSU_1 or PSU_2), this fan's PWM, source, curve nodes, tolerance, steps
        /// and control mode. It then calls SetFanManual(false). The nodes come from the curve, so a
        /// curve must be attached.
        /// </summary>
        private void applyCheckedFans()
        {
            foreach (FanCheckVM fanVM in FanCheckItems)
            {
                if (fanVM.IsChecked)
                {
                    if(fanVM.PropertyName != _propertyName)
                    {
                        PropertyNameEnum propertyName = fanVM.PropertyName;
                        if (IsFanModeSupported)     //Does not include PSU 1 2
                        {
                            if (propertyName != PropertyNameEnum.PSU_1
                            && propertyName != PropertyNameEnum.PSU_2)
                                _fanControl.SetFanMode(propertyName, _fanMode);

                        }
                        _fanControl.SetFanPwm(propertyName, _fanControl.GetFanPwm(_propertyName));

                        _fanControl.SetFanSource(propertyName, _fanSource);
                        _fanControl.SetNodes(propertyName, _fanCurve.Nodes.ToArray());
                        _fanControl.SetTolerance(propertyName, _tolerance);
                        _fanControl.SetStepUp(propertyName, _stepUp);
                        _fanControl.SetStepDown(propertyName, _stepDown);
                        _fanControl.SetSmartAdvanced(propertyName, _isAdvanced);
                        _fanControl.SetFanManual(propertyName, false);
                    }
                }
            }
        }

        #endregion

    }
}
