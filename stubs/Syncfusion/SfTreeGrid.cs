// Stand-in for Syncfusion's SfTreeGrid, a paid WPF control that no registry serves. A plain WPF
// TreeView: rows come from ItemsSource and the items' ChildPropertyName collection; with
// AutoGenerateColumns a row shows each public property value of its item (collections left out),
// otherwise the item's text. No column headers, sorting, filtering or editing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.TreeGrid")]

namespace Syncfusion.UI.Xaml.TreeGrid
{
    public class SfTreeGrid : TreeView
    {
        private string childPropertyName;
        private bool autoGenerateColumns;

        public SfTreeGrid()
        {
            TreeGridColumnSizer = new TreeGridColumnSizer(this);
            AddHandler(TreeViewItem.ExpandedEvent, new RoutedEventHandler((s, e) => NodeExpanded?.Invoke(this, new NodeExpandedEventArgs(new TreeNode(e.OriginalSource as TreeViewItem)))));
            AddHandler(TreeViewItem.CollapsedEvent, new RoutedEventHandler((s, e) => NodeCollapsed?.Invoke(this, new NodeCollapsedEventArgs(new TreeNode(e.OriginalSource as TreeViewItem)))));
            BuildItemTemplate();
        }

        public event EventHandler<NodeExpandedEventArgs> NodeExpanded;
        public event EventHandler<NodeCollapsedEventArgs> NodeCollapsed;

        public TreeGridColumnSizer TreeGridColumnSizer { get; }

        public string ChildPropertyName
        {
            get { return childPropertyName; }
            set { childPropertyName = value; BuildItemTemplate(); }
        }

        public bool AutoGenerateColumns
        {
            get { return autoGenerateColumns; }
            set { autoGenerateColumns = value; BuildItemTemplate(); }
        }

        private void BuildItemTemplate()
        {
            var template = new HierarchicalDataTemplate();
            if (!string.IsNullOrEmpty(childPropertyName))
            {
                template.ItemsSource = new Binding(childPropertyName);
            }
            if (autoGenerateColumns)
            {
                template.VisualTree = new FrameworkElementFactory(typeof(TreeGridRow));
            }
            else
            {
                template.VisualTree = new FrameworkElementFactory(typeof(TextBlock));
                template.VisualTree.SetBinding(TextBlock.TextProperty, new Binding());
            }
            ItemTemplate = template;
        }
    }

    /// <summary>
    /// One row: a text per public, non-collection property of the item, bound so it follows changes.
    /// </summary>
    internal class TreeGridRow : StackPanel
    {
        public TreeGridRow()
        {
            Orientation = Orientation.Horizontal;
            DataContextChanged += (s, e) =>
            {
                Children.Clear();
                if (DataContext == null)
                {
                    return;
                }
                foreach (var property in DataContext.GetType().GetProperties())
                {
                    if (property.GetIndexParameters().Length > 0 || (property.PropertyType != typeof(string) && typeof(IEnumerable).IsAssignableFrom(property.PropertyType)))
                    {
                        continue;
                    }
                    var text = new TextBlock { Margin = new Thickness(0, 0, 12, 0), ToolTip = property.Name };
                    text.SetBinding(TextBlock.TextProperty, new Binding(property.Name) { Mode = BindingMode.OneWay });
                    Children.Add(text);
                }
            };
        }
    }

    public class TreeGridColumnSizer
    {
        private readonly SfTreeGrid treeGrid;

        internal TreeGridColumnSizer(SfTreeGrid treeGrid)
        {
            this.treeGrid = treeGrid;
        }

        /// <summary>
        /// Row widths come from WPF layout, so forgetting the sizes means measuring again.
        /// </summary>
        public void ResetAutoCalculationforAllColumns()
        {
            treeGrid.InvalidateMeasure();
        }

        public void Refresh()
        {
            treeGrid.UpdateLayout();
        }
    }

    /// <summary>
    /// A row of the tree: its item and the rows of its child items that WPF has created.
    /// </summary>
    public class TreeNode
    {
        private readonly TreeViewItem container;

        internal TreeNode(TreeViewItem container, object item = null)
        {
            this.container = container;
            Item = container?.DataContext ?? item;
        }

        public object Item { get; }

        public TreeNodes ChildNodes => new TreeNodes(container == null ? Enumerable.Empty<TreeNode>() :
            container.Items.Cast<object>().Select(child => new TreeNode(container.ItemContainerGenerator.ContainerFromItem(child) as TreeViewItem, child)));

        public bool HasChildNodes => ChildNodes.Count > 0;
    }

    public class TreeNodes : List<TreeNode>
    {
        internal TreeNodes(IEnumerable<TreeNode> nodes) : base(nodes)
        {
        }
    }

    public class NodeExpandedEventArgs : EventArgs
    {
        internal NodeExpandedEventArgs(TreeNode node)
        {
            Node = node;
        }

        public TreeNode Node { get; }
    }

    public class NodeCollapsedEventArgs : EventArgs
    {
        internal NodeCollapsedEventArgs(TreeNode node)
        {
            Node = node;
        }

        public TreeNode Node { get; }
    }
}
