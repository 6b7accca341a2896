// Stand-in for the Silverlight 5 runtime (System.Windows, System.Windows.Controls): a plain element
// tree. Controls hold their properties, children and items; nothing is drawn and no binding is
// evaluated, but for a DataGrid's ItemsSource="{Binding X}". A ContentControl raises Loaded on the
// element it shows and Unloaded on the one it replaces, as the runtime does when a region or a
// window shows a view.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace System.Windows
{
    /// <summary>
    /// Nothing in this stub ever raises MouseLeftButtonUp. In Silverlight, the element raises it
    /// when the left mouse button is released over it.
    /// </summary>
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
    }

    public enum Visibility { Visible, Collapsed }

    public enum VerticalAlignment { Top, Center, Bottom, Stretch }

    public struct Thickness
    {
        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left; Top = top; Right = right; Bottom = bottom;
        }
        public double Left, Top, Right, Bottom;
    }

    public class DependencyProperty
    {
        internal readonly Func<DependencyObject, object> Read;
        internal DependencyProperty(Func<DependencyObject, object> read) { Read = read; }
    }

    public class DependencyObject
    {
        public object GetValue(DependencyProperty dp) { return dp.Read(this); }
    }

    public class UIElement : DependencyObject
    {
        public event MouseButtonEventHandler MouseLeftButtonUp;
    }

    public class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty NameProperty = new DependencyProperty(o => ((FrameworkElement)o).Name);
        public static readonly DependencyProperty TagProperty = new DependencyProperty(o => ((FrameworkElement)o).Tag);

        public string Name { get; set; } = "";
        public object Tag { get; set; }
        public object DataContext { get; set; }
        public DependencyObject Parent { get; internal set; }
        public Thickness Margin { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;
        public event EventHandler LayoutUpdated;

        /// <summary>The elements this one holds: panel children, content, items.</summary>
        internal virtual IEnumerable LogicalChildren { get { return Enumerable.Empty<object>(); } }

        /// <summary>Finds the element of that name here or below.</summary>
        public object FindName(string name)
        {
            if (Name == name) return this;
            foreach (var child in LogicalChildren.OfType<FrameworkElement>())
            {
                var found = child.FindName(name);
                if (found != null) return found;
            }
            return null;
        }

        internal void RaiseLoaded() { if (Loaded != null) Loaded(this, new RoutedEventArgs()); }
        internal void RaiseUnloaded() { if (Unloaded != null) Unloaded(this, new RoutedEventArgs()); }
        internal void RaiseLayoutUpdated() { if (LayoutUpdated != null) LayoutUpdated(this, EventArgs.Empty); }

        internal static void Adopt(object child, DependencyObject parent)
        {
            var fe = child as FrameworkElement;
            if (fe != null) fe.Parent = parent;
        }
    }

    public static class VisualStateManager
    {
        /// <summary>No control template defines visual states here, so no state is entered.</summary>
        public static bool GoToState(System.Windows.Controls.Control control, string stateName, bool useTransitions)
        {
            return false;
        }
    }
}

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
    }

    public class ContentControl : Control
    {
        private object _content;
        public object Content
        {
            get { return _content; }
            set
            {
                var old = _content as FrameworkElement;
                _content = value;
                Adopt(value, this);
                // Unloaded and Loaded are raised at once, inside this setter, whether or not this
                // control is itself shown. Silverlight raises Loaded only after the element has
                // joined the live visual tree, and not from within the Content setter.
                if (old != null && !ReferenceEquals(old, value)) old.RaiseUnloaded();
                var shown = value as FrameworkElement;
                if (shown != null && !ReferenceEquals(old, value)) shown.RaiseLoaded();
            }
        }
        internal override IEnumerable LogicalChildren { get { return new[] { _content }; } }
    }

    public class UserControl : Control
    {
        private UIElement _content;
        public UIElement Content
        {
            get { return _content; }
            set { _content = value; Adopt(value, this); }
        }
        internal override IEnumerable LogicalChildren { get { return new[] { _content }; } }
    }

    public class ChildWindow : ContentControl
    {
        public object Title { get; set; }
        public bool IsOpen { get; private set; }

        public void Show()
        {
            IsOpen = true;
            RaiseLayoutUpdated();
        }

        /// <summary>
        /// Close only clears IsOpen. The Silverlight ChildWindow also raises Closing and Closed,
        /// and this stub defines neither event.
        /// </summary>
        public void Close()
        {
            IsOpen = false;
        }
    }

    public class UIElementCollection : Collection<UIElement>
    {
        private readonly DependencyObject _owner;
        internal UIElementCollection(DependencyObject owner) { _owner = owner; }
        protected override void InsertItem(int index, UIElement item)
        {
            FrameworkElement.Adopt(item, _owner);
            base.InsertItem(index, item);
        }
    }

    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; private set; }
        internal override IEnumerable LogicalChildren { get { return Children; } }
    }

    public class Canvas : Panel
    {
    }

    public class Grid : Panel
    {
    }

    public class ItemCollection : Collection<object>
    {
        private readonly DependencyObject _owner;
        internal ItemCollection(DependencyObject owner) { _owner = owner; }
        protected override void InsertItem(int index, object item)
        {
            FrameworkElement.Adopt(item, _owner);
            base.InsertItem(index, item);
        }
        protected override void ClearItems()
        {
            var tree = _owner as TreeView;
            if (tree != null) tree.SelectedItem = null;
            base.ClearItems();
        }
    }

    public class ItemsControl : Control
    {
        public ItemsControl() { Items = new ItemCollection(this); }
        public ItemCollection Items { get; private set; }
        public IEnumerable ItemsSource { get; set; }
        public string DisplayMemberPath { get; set; }
        internal override IEnumerable LogicalChildren { get { return Items; } }
    }

    public class Selector : ItemsControl
    {
        private object _selectedItem;
        public string SelectedValuePath { get; set; }

        private IList<object> Shown { get { return (ItemsSource ?? Items).Cast<object>().ToList(); } }

        public int SelectedIndex
        {
            get { return Shown.IndexOf(_selectedItem); }
            set { var shown = Shown; _selectedItem = value >= 0 && value < shown.Count ? shown[value] : null; }
        }

        public object SelectedItem
        {
            get { return _selectedItem; }
            set { _selectedItem = value != null && Shown.Contains(value) ? value : null; }
        }

        /// <summary>The selected item's member named by SelectedValuePath, or the item itself.</summary>
        public object SelectedValue
        {
            get
            {
                if (_selectedItem == null || string.IsNullOrEmpty(SelectedValuePath)) return _selectedItem;
                return _selectedItem.GetType().GetProperty(SelectedValuePath).GetValue(_selectedItem, null);
            }
        }
    }

    public class ComboBox : Selector
    {
    }

    public class ListBox : Selector
    {
    }

    public class TabControl : ItemsControl
    {
        public object SelectedItem { get; set; }
    }

    public class TabItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class HeaderedItemsControl : ItemsControl
    {
        public object Header { get; set; }
    }

    public class TreeView : ItemsControl
    {
        public object SelectedItem { get; internal set; }
    }

    public class TreeViewItem : HeaderedItemsControl
    {
        private bool _isSelected;
        public bool IsExpanded { get; set; }

        /// <summary>Selecting an item makes it its tree's SelectedItem and unselects the one before.</summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                DependencyObject up = Parent;
                while (up is TreeViewItem) up = ((TreeViewItem)up).Parent;
                var tree = up as TreeView;
                if (tree == null) return;
                var before = tree.SelectedItem as TreeViewItem;
                if (value)
                {
                    tree.SelectedItem = this;
                    if (before != null && before != this) before._isSelected = false;
                }
                else if (before == this)
                    tree.SelectedItem = null;
            }
        }
    }

    public class DataGrid : Control
    {
        private IEnumerable _itemsSource;
        public DataGrid() { Columns = new ObservableCollection<DataGridColumn>(); }

        /// <summary>The member named by the XAML's ItemsSource="{Binding X}", until code sets ItemsSource.</summary>
        internal string ItemsSourcePath;

        /// <summary>Set by code, or else read at each use from the DataContext the grid inherits.</summary>
        public IEnumerable ItemsSource
        {
            get
            {
                if (ItemsSourcePath == null) return _itemsSource;
                DependencyObject up = this;
                while (up is FrameworkElement && ((FrameworkElement)up).DataContext == null) up = ((FrameworkElement)up).Parent;
                var context = up is FrameworkElement ? ((FrameworkElement)up).DataContext : null;
                return context == null ? null : (IEnumerable)context.GetType().GetProperty(ItemsSourcePath).GetValue(context, null);
            }
            set { _itemsSource = value; ItemsSourcePath = null; }
        }
        public object SelectedItem { get; set; }
        public ObservableCollection<DataGridColumn> Columns { get; private set; }
    }

    public class DataGridColumn : DependencyObject
    {
        public object Header { get; set; }
        public virtual FrameworkElement GetCellContent(object dataItem) { return null; }
    }

    public class DataGridTemplateColumn : DataGridColumn
    {
        private readonly Dictionary<object, FrameworkElement> _cells = new Dictionary<object, FrameworkElement>();
        public DataTemplate CellTemplate { get; set; }

        /// <summary>Every row is realized: each item gets its own cell, made from the template once.</summary>
        public override FrameworkElement GetCellContent(object dataItem)
        {
            FrameworkElement cell;
            if (dataItem == null || CellTemplate == null) return null;
            if (!_cells.TryGetValue(dataItem, out cell))
            {
                cell = (FrameworkElement)CellTemplate.LoadContent();
                cell.DataContext = dataItem;
                _cells[dataItem] = cell;
            }
            return cell;
        }
    }

    public class DataPager : Control
    {
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;
        protected virtual void OnClick() { if (Click != null) Click(this, new RoutedEventArgs()); }
    }

    public class ToggleButton : ButtonBase
    {
        public bool? IsChecked { get; set; } = false;

        /// <summary>A click turns the box over, then raises Click.</summary>
        protected override void OnClick()
        {
            // A box holding null turns to true here, while Silverlight's ToggleButton turns null
            // to false. This stub also has no IsThreeState, so true always turns to false. Click
            // is raised after the new value is set, and no Checked or Unchecked event is raised.
            IsChecked = IsChecked != true;
            base.OnClick();
        }
    }
}

namespace System.Windows.Controls
{
    public class CheckBox : System.Windows.Controls.Primitives.ToggleButton
    {
    }
}

namespace System.Windows.Input
{
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class MouseButtonEventArgs : RoutedEventArgs
    {
    }
}

namespace System.ComponentModel
{
    public static class DesignerProperties
    {
        /// <summary>The module always runs in the application here, never in a designer.</summary>
        public static bool IsInDesignTool { get { return false; } }
    }
}
