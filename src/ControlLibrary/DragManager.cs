using System;
using System.Windows;
using System.Windows.Input;

namespace ControlLibrary
{
    /// <summary>
    /// Drags files out of a window once the mouse, pressed on them, has moved past the system's
    /// drag distance.
    /// </summary>
    public class DragManager
    {
        private readonly Window _window;
        private UIElement _root;
        private UIElement[] _items;
        private Point _start;
        private DataObject _data;

        public DragManager(Window window)
        {
            _window = window;
        }

        /// <summary>
        /// Arms a drag of data from root; point is where the button went down, in the window.
        /// The items are dimmed while they are dragged.
        /// </summary>
        public void MouseLeftButtonDown(UIElement root, UIElement[] items, Point point, DataObject data)
        {
            _root = root;
            _items = items;
            _start = point;
            _data = data;
        } // MouseLeftButtonDown

        public void MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _data = null;
        } // MouseLeftButtonUp

        public void MouseMove(object sender, MouseEventArgs e)
        {
            if (null == _data || MouseButtonState.Pressed != e.LeftButton)
                return;
            Vector move = e.GetPosition(_window) - _start;
            if (Math.Abs(move.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(move.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            DataObject data = _data;
            _data = null;
            SetOpacity(0.5);
            DragDrop.DoDragDrop(_root, data, DragDropEffects.Copy);
            SetOpacity(1.0);
        } // MouseMove

        private void SetOpacity(double opacity)
        {
            foreach (var item in _items)
            {
                if (null != item) item.Opacity = opacity;
            }
        } // SetOpacity
    } // DragManager
}
