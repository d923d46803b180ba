/*
 * Maps a fan curve between node units (X is temperature 0 to 127, Y is speed 0 to 100) and canvas
 * coordinates, and draws it as a filled path. It also handles node selection, clicks, drags and
 * key nudges, and positions the live temperature and speed marker lines. Setting Nodes or
 * CurveSize converts the nodes to Points, and setting Points rebuilds LinePath, so every node
 * change reaches the drawing through that chain. Drags and nudges never write _nodes directly:
 * they only set SelectedNode and raise SelectedNodeChanged. FanSetupViewModel, which listens,
 * stores the node and reassigns Nodes. RectPoints and the marker shapes are supplied from outside
 * and are only indexed or moved here.
 */
using ELeetX.Core.ViewModels;
using SmartFan.UI.Models;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SmartFan.UI.ViewModels
{
    public class FanCurveViewModel : MyBindableBase
    {
        private String _curveName = "";
        private Size _curveSize = Size.Empty;

        public String CurveName { get { return _curveName; } set { SetProperty(ref _curveName, value); } }
        /// <summary>
        /// The setter raises no change notification. A new size only recomputes Points, and no
        /// conversion happens while the size is still Size.Empty, so nodes set earlier are drawn
        /// once a real size arrives.
        /// </summary>
        public Size CurveSize { get { return _curveSize; } set { _curveSize = value; nodesToPoints(); } }

        #region Curve Enabled
        private bool _isCurveEnabled = false;
        public bool IsCurveEnabled
        {
            get { return _isCurveEnabled; }
            set
            {
                // Only a real change notifies. Disabling the curve also clears the selection,
                // which restores the old rectangle's fill and reports index -1.
                if (_isCurveEnabled != value)
                {
                    _isCurveEnabled = value;
                    IsCurveEnableChanged?.Invoke(this, _isCurveEnabled);
                    if (!_isCurveEnabled)
                        SelectedIndex = -1;
                }
            }
        }
        public event EventHandler<int> SelectedIndexChanged;
        public event EventHandler<Point> SelectedNodeChanged;
        public event EventHandler<bool> IsCurveEnableChanged;
        #endregion


        #region Nodes, Points and LinePath
        /// <summary>
        /// Padding in canvas units. _xOffset and _yOffset equal it, so the "+ offset - _offset"
        /// terms in nodeToPoint cancel and only the scale differs.
        /// </summary>
        private const double _offset = 7;
        private double _xOffset = _offset;
        private double _yOffset = _offset;
        private String _fanSourceName;
        private int _tempMonitor = 0;
        private int _drawTemp = 0;

        /// <summary>
        /// Defaults to 5. FanSetupViewModel sets it before assigning Nodes, so trimming uses the
        /// current limit.
        /// </summary>
        private int _nodesMax = 5;
        public int NodesMax { get { return _nodesMax; } set { _nodesMax = value; } }

        private List<Point> _nodes = new List<Point>();
        public List<Point> Nodes
        {
            get { return _nodes; }
            // The list is kept by reference and trimmed in place, so entries past NodesMax are
            // removed from the caller's own list. MouseClickOnLine relies on reassigning the same
            // list to trim and redraw after an insert.
            set
            {
                _nodes = value;
                if (_nodes.Count > _nodesMax)
                { _nodes.RemoveRange(_nodesMax, _nodes.Count - _nodesMax); }
                nodesToPoints();
            }
        }

        private List<Point> _points = new List<Point>();
        public List<Point> Points { get { return _points; } set { SetProperty(ref _points, value); pointsToLinePath(); } }

        /// <summary>
        /// Scaling divides by X_Max (130), while checkNodeMoved clamps temperatures to X_MaxLimit
        /// (127). This leaves 3 units of width to the right of the highest allowed node.
        /// </summary>
        const int X_MaxLimit = 127; //127 is the real maximum value
        const int X_Max = X_MaxLimit + 3;
        const int Y_Max = 100;

        /// <summary>
        /// Builds a new list and assigns it through Points, so SetProperty sees a new reference and
        /// pointsToLinePath runs. With no size or no nodes, the old Points and LinePath are left as
        /// they were.
        /// </summary>
        private void nodesToPoints()
        {
            if (_curveSize.IsEmpty)
                return;  //Can not convert nodes to points, waiting for curve size ready.

            if (_nodes.Count == 0)
                return;

            var pts = new List<Point>();
            foreach (var node in _nodes)
                pts.Add(nodeToPoint(node));
            Points = pts;
        }
        /// <summary>
        /// On a 274 by 214 canvas, xScale = 260 / 130 = 2 and yScale = 200 / 100 = 2. Node (50, 40)
        /// maps to (100, 119) and node (0, 0) maps to (0, 199). Y is flipped because speed grows
        /// upward while canvas Y grows downward.
        /// </summary>
        private Point nodeToPoint(Point node)
        {
            // Since drawing curve has padding, the calculation is below:
            // (_curveSize.Width - _xOffset * 2) --> This is the real canvas width to draw curve

            double xScale = (_curveSize.Width - _xOffset * 2) / X_Max;   //Temp(0~127)   127 + 3: 3 means padding
            double yScale = (_curveSize.Height - _yOffset * 2) / Y_Max;    //Speed(0~100)

            return new Point
            {
                X = node.X * xScale + _xOffset - _offset,
                Y = (Y_Max - node.Y) * yScale + _yOffset - _offset - 1,     //-1: for better locate the node
            };
        }

        private PathGeometry _linePath = new PathGeometry();
        public PathGeometry LinePath { get { return _linePath; } set { SetProperty(ref _linePath, value); } }
        /// <summary>
        /// Builds a closed shape under the curve. It starts at the canvas point of (0, 0), visits
        /// each point in order, runs horizontally at the last point's height to the X_Max edge,
        /// drops to speed 0 there, and returns to the start. A point equal to the one before it is
        /// dropped, so a first node at (0, 0) merges with the start point.
        /// </summary>
        private void pointsToLinePath()
        {
            var pointsChecked = new List<Point>();
            pointsChecked.Add(nodeToPoint(new Point(0,0)));   //Add a default start point, which is from 0 temp(maybe higher), 0 speed
            for (int i = 0; i < _points.Count; i++)
                if(_points[i] != pointsChecked[pointsChecked.Count - 1])
                pointsChecked.Add(_points[i]);

            if (pointsChecked.Count == 0)
                return;

            // nodeToPoint gives X 0 for temperature 0, so this start point coincides with
            // pointsChecked[0].
            Point startPoint = new Point(0, pointsChecked[0].Y);
            
            var segments = new List<LineSegment>();
            foreach (var item in pointsChecked)
                segments.Add(new LineSegment(item, true));

            //Add a default last point, which is from max temp, 0 speed
            var endPoint = nodeToPoint(new Point(X_Max, 0));
            var lastPoint = new Point(endPoint.X, pointsChecked[pointsChecked.Count - 1].Y);
            segments.Add(new LineSegment(lastPoint, true));
            segments.Add(new LineSegment(endPoint, true));

            //Close the rectangle
            lastPoint = pointsChecked[0];
            segments.Add(new LineSegment(lastPoint, true));     //For a Curve, this point should not be added

            var pf = new PathFigure(startPoint, segments, true); //For a Curve, this param should be false
            var pg = new PathGeometry();
            pg.Figures.Add(pf);
            LinePath = pg;
        }
        private void pointsToRectPath()
        {
            if (_points.Count == 0)
                return;
            double xScale = (_curveSize.Width - 14) / X_Max;
            Point startPoint = new Point(0 * xScale + 1, _points[0].Y);
            var segments = new List<LineSegment>();
            for (int i = 1; i < _points.Count; ++i)
            {
                Point pointB = _points[i];
                Point pointA = _points[i - 1];
                if (pointA.Y != pointB.Y)
                {
                    pointA.X = pointB.X;
                    segments.Add(new LineSegment(pointA, true));
                }
                segments.Add(new LineSegment(pointB, true));
            }
            var lastPoint = new Point(_points[_points.Count - 1].X, 0);
            segments.Add(new LineSegment(lastPoint, true));
            var pf = new PathFigure(startPoint, segments, false);
            var pg = new PathGeometry();
            pg.Figures.Add(pf);
            LinePath = pg;
        }
        #endregion

        /// <summary>
        /// Filled from outside. Entry i must be the shape for _nodes[i], because selection uses the
        /// same index for both lists.
        /// </summary>
        public List<Rectangle> RectPoints = new List<Rectangle>();
        private SolidColorBrush _selectBrush = new SolidColorBrush(Color.FromRgb(255, 255, 0));
        private SolidColorBrush _normalBrush = new SolidColorBrush(Color.FromRgb(128, 128, 128));
        private SolidColorBrush _gridBrush = new SolidColorBrush(Color.FromRgb(51, 51, 51));    //0x33 = 51
        public SolidColorBrush NodeBrush { get { return _normalBrush; } }
        public SolidColorBrush GridBrush { get { return _gridBrush; } }

        #region Curve Mouse Event

        private int _selectedIndex = -1;
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                // The old rectangle is repainted before the index changes, because afterwards the
                // old index is lost.
                if (_selectedIndex >= 0)
                    RectPoints[_selectedIndex].Fill = _normalBrush;

                _selectedIndex = value;

                // SelectedIndexChanged fires before SelectedNode is updated. FanSetupViewModel has
                // therefore already moved or cleared its own selection when SelectedNodeChanged
                // arrives, and the (-1, -1) clearing value is written into no row.
                SelectedIndexChanged?.Invoke(this, _selectedIndex);

                if (_selectedIndex >= 0)
                {
                    RectPoints[_selectedIndex].Fill = _selectBrush;
                    RectPoints[_selectedIndex].Focusable = true;
                    if (!RectPoints[_selectedIndex].IsFocused)
                        RectPoints[_selectedIndex].Focus();         //Update focused node, in order to capture keyboard event
                    // Requires _nodes to hold an entry at the selected index.
                    SelectedNode = _nodes[_selectedIndex];
                }
                else
                    SelectedNode = new Point(-1, -1);   //Clear selected node value
            }
        }

        /// <summary>
        /// Repaints the highlight and stores the index without raising SelectedIndexChanged or
        /// touching SelectedNode or focus. A selection made in FanSetupViewModel's list is
        /// therefore not echoed back to it. Indexes at or past NodesMax are ignored, and -1 only
        /// clears the highlight.
        /// </summary>
        public void SetSelectedIndex(int index)
        {
            if (index >= NodesMax)
                return;
            if (_selectedIndex >= 0)
                RectPoints[_selectedIndex].Fill = _normalBrush;

            if (index >= 0)
                RectPoints[index].Fill = _selectBrush;
            _selectedIndex = index;
        }

        private Point _selectedNode = new Point(-1, -1);
        public Point SelectedNode
        {
            get { return _selectedNode; }
            set
            {
                // Only a different value notifies. The node is not stored in _nodes here.
                if (_selectedNode != value)
                {
                    _selectedNode = value;
                    RaisePropertyChanged("SelectedNode");
                    SelectedNodeChanged?.Invoke(this, _selectedNode);
                }
            }
        }
        /// <summary>
        /// Matches by reference against RectPoints and selects the hit rectangle unless it is
        /// already selected. Returns true for any node rectangle and false otherwise.
        /// </summary>
        public bool MouseClickOnPoint(Rectangle rectangle)
        {
            for (int i = 0; i < RectPoints.Count; i++)
            {
                if (rectangle == RectPoints[i])
                {
                    if (_selectedIndex != i)
                        SelectedIndex = i;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds a node at the clicked spot unless the curve already has NodesMax points. The node
        /// goes before the first node that is at least as high in both temperature and speed, or at
        /// the end otherwise. Nodes = _nodes then trims and redraws, and the new node's rectangle
        /// is selected, which needs RectPoints to hold that index.
        /// </summary>
        public void MouseClickOnLine(Point point)
        {
            if (_points.Count == _nodesMax)
                return;

            Point node = pointToNode(point);
            int index = -1;

            for (int i = 0; i < _nodes.Count; ++i)
            {
                if (node.X <= _nodes[i].X)
                {
                    if (node.Y <= _nodes[i].Y)
                    {
                        index = i;
                        break;
                    }
                }
            }

            if (index == -1)
                index = _nodes.Count;
            _nodes.Insert(index, node);
            Nodes = _nodes;
            MouseClickOnPoint(RectPoints[index]);
        }
        /// <summary>
        /// Inverse of nodeToPoint, truncating to whole units. On a 274 by 214 canvas, point (107,
        /// 61) gives X = (int)(100 / 2) = 50 and Y = 100 - (int)30.5 = 70. With isFollowLine, the
        /// node is then pulled onto the existing curve.
        /// </summary>
        private Point pointToNode(Point point, bool isFollowLine = true)
        {
            double xScale = (_curveSize.Width - 14) / X_Max;
            double yScale = (_curveSize.Height - 14) / 100;

            Point node = new Point();
            node.X = (int)((point.X - _offset) / xScale);      //Since curve XAxis will not exceed max limit, default it to decimal
            node.Y = Y_Max - (int)(point.Y / yScale);

            if (!isFollowLine)
                return node;

            // Finds the first node whose temperature is at or above the new node's.
            int index = -1;
            for (int i = 0; i < _nodes.Count; i++)
            {
                if (node.X <= _nodes[i].X)
                {
                    index = i;
                    break;
                }
            }

            // The click is at or left of the first node, so it takes that node's speed.
            if (index == 0)
            {
                node.Y = _nodes[index].Y;
                return node;
            }

            // The click is past every node, so it takes the speed of the node at the last point's
            // index.
            if (index == -1)
            {
                node.Y = _nodes[_points.Count - 1].Y;
                return node;
            }

            Point node1_2 = _nodes[index - 1];
            Point node2_2 = _nodes[index];

            // Between two nodes, Y snaps to the left node's speed and X snaps to the right node's
            // temperature when within 1 unit.
            if (Math.Abs(node.Y - node1_2.Y) <= 1)
                node.Y = node1_2.Y;

            if (Math.Abs(node.X - node2_2.X) <= 1)
                node.X = node2_2.X;

            return node;
        }

        /// <summary>
        /// Uses the raw position without line snapping, clamps it, and publishes it as
        /// SelectedNode. Does nothing when no node is selected.
        /// </summary>
        public void DragMove(Point point)
        {
            if (_selectedIndex < 0)
                return;
            
            Point node = pointToNode(point, false);
            checkNodeMoved(ref node);
            SelectedNode = node;
        }

        /// <summary>
        /// Pins the first node to temperature 0 and clamps every node to 0..127 temperature and
        /// 0..100 speed. For example, nudging node (127, 50) by +1 in X leaves it at 127.
        /// </summary>
        private void checkNodeMoved(ref Point node)
        {
            if (_selectedIndex == 0)//Default temperature of node 1 is 0
                node.X = 0;
            if (node.X < 0)
                node.X = 0;
            else if (node.X > X_MaxLimit)
                node.X = X_MaxLimit;

            if (node.Y < 0)    //speed is 0
            {
                node.Y = 0;
                return;
            }
            if (node.Y > Y_Max)   //speed is 100
                node.Y = Y_Max;
        }

        /// <summary>
        /// Nudges by whole units from the node stored in _nodes, then clamps and publishes it the
        /// same way a drag does.
        /// </summary>
        public void MoveNode(int x, int y)
        {
            if (_selectedIndex == -1)
                return;

            Point node = _nodes[_selectedIndex];
            node.X += x;
            node.Y += y;
            
            checkNodeMoved(ref node);
            SelectedNode = node;
        }
        #endregion

        #region Temp Line

        public Path TempLine { get; set; }
        public TextBlock TempText { get; set; }

        private bool _isShowTempLine = true;
        public bool IsShowTempLine
        {
            get { return _isShowTempLine; }
            set
            {
                if (SetProperty(ref _isShowTempLine, value))
                    drawTempLine(_tempMonitor);
            }
        }
        /// <summary>
        /// A leading space is stored in front of the given name.
        /// </summary>
        public String FanSourceName { get { return _fanSourceName; } set { SetProperty(ref _fanSourceName, " " + value); } }
        public int TempMonitor
        {
            get { return _tempMonitor; }
            set
            {
                if (SetProperty(ref _tempMonitor, value))
                    drawTempLine(_tempMonitor);
            }
        }
        /// <summary>
        /// Moves only the Left margins, and needs TempLine and TempText assigned first. It skips
        /// when the line is hidden or temp equals the last drawn value, which starts at 0.
        /// _drawTemp isn't updated while hidden, so a reading that arrived meanwhile is drawn when
        /// the line is shown. On a 274 wide canvas, temp 50 gives oriX 100, line Left 107 and text
        /// Left 118.
        /// </summary>
        private void drawTempLine(int temp)
        {
            if (!_isShowTempLine)
                return;

            if (_drawTemp == temp)
                return;
            else
                _drawTemp = temp;

            double xScale = (_curveSize.Width - _xOffset * 2) / X_Max;
            double oriX = temp * xScale;

            var position = TempLine.Margin;
            position.Left = oriX + _xOffset;
            TempLine.Margin = position;

            position = TempText.Margin;
            position.Left = oriX + 18;
            TempText.Margin = position;
        }
        #endregion

        #region Speed Line

        public Path SpeedLine { get; set; }
        public TextBlock SpeedText { get; set; }

        private bool _isShowSpeedLine = false;    //Automatically set to ture after 1st time set CurrentPWM
        public bool IsShowSpeedLine { get { return _isShowSpeedLine; }
            set {
                if (SetProperty(ref _isShowSpeedLine, value))
                    drawSpeedLine(_curFanPWM);
            } }
        private int _curFanPWM = -1;
        /// <summary>
        /// PropertyChanged is raised on every set, even when the value is unchanged.
        /// </summary>
        public int CurFanPWM {
            get { return _curFanPWM; }
            set {
                if (_curFanPWM == -1)       // = -1 means the first time set value. Automatically set IsShowSpeedLine to ture
                {
                    _curFanPWM = value;
                    // This draws only if the line was hidden until now. If IsShowSpeedLine was
                    // already true, the first reading appears only when a different one arrives.
                    IsShowSpeedLine = true;
                }
                else
                {
                    if (_curFanPWM != value)
                    {
                        _curFanPWM = value;
                        drawSpeedLine(_curFanPWM);      //has been updated in Fan Setup View.
                    }
                }
                RaisePropertyChanged("CurFanPWM");
            } }

        string _fanSpeed = "0";
        public String FanSpeed { get { return _fanSpeed;} set { SetProperty(ref _fanSpeed, value); } }
        double _oriYPos = -1;
        /// <summary>
        /// Ignores PWM outside 0..100, and skips when the computed Y equals the last drawn one
        /// (_oriYPos, which starts at -1). On a 214 high canvas, PWM 40 gives yScale 2 and oriY
        /// 120, so the line's Top becomes 126 and the text's Top 142. SpeedLine and SpeedText must
        /// be assigned first.
        /// </summary>
        private void drawSpeedLine(int pwm)
        {
            if (!_isShowSpeedLine)
                return;

            if (pwm < 0 || pwm > Y_Max)
                return;
            double yScale = (_curveSize.Height - _yOffset * 2) / 100;
            
            double oriY = (Y_Max - pwm) * yScale;
            if (_oriYPos == oriY)
                return;
            _oriYPos = oriY;
            var position = SpeedLine.Margin;
            position.Top = oriY + _yOffset - 1 ;
            SpeedLine.Margin = position;

            position = SpeedText.Margin;
            position.Top = oriY + 22 ;
            SpeedText.Margin = position;
        }

        #endregion
    }
}
