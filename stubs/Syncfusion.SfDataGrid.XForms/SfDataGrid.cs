// Stand-in for Syncfusion's SfDataGrid (Syncfusion.SfDataGrid.XForms), which no registry serves here.
// It is a ListView whose row template is built from its columns, so any screen that shows and
// uses a ListView shows and uses it too.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Syncfusion.Data;
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    public enum ColumnSizer
    {
        None,
        Star
    }

    public class SfDataGrid : ListView
    {
        bool autoGenerateColumns;

        public SfDataGrid()
        {
            RowHeight = 50;
            Columns.CollectionChanged += (sender, e) => RebuildTemplate();
            View = new DataSourceView(this);
            RebuildTemplate();
        }

        /// <summary>The grid's columns; the row template follows them.</summary>
        public ObservableCollection<GridColumn> Columns { get; } = new ObservableCollection<GridColumn>();

        /// <summary>Held as set: nothing groups here, so the rows never show.</summary>
        public ObservableCollection<GridGroupSummaryRow> GroupSummaryRows { get; } = new ObservableCollection<GridGroupSummaryRow>();

        /// <summary>When true and no columns are given, one text column per public property of the items.</summary>
        public bool AutoGenerateColumns
        {
            get => autoGenerateColumns;
            set
            {
                autoGenerateColumns = value;
                RebuildTemplate();
            }
        }

        /// <summary>The records shown (View.Records.Count is the number of items).</summary>
        public DataSourceView View { get; }

        public double HeaderRowHeight { get; set; } = 50;

        public ColumnSizer ColumnSizer { get; set; }

        public bool AllowPullToRefresh { get; set; }

        public bool AllowDraggingColumn { get; set; }

        public bool AllowSorting { get; set; }

        public bool AllowMultiSorting { get; set; }

        public bool AutoExpandGroups { get; set; }

        public bool AllowGroupExpandCollapse { get; set; }

        void RebuildTemplate()
        {
            ItemTemplate = new DataTemplate(CreateRow);
        }

        object CreateRow()
        {
            var row = new StackLayout { Orientation = StackOrientation.Horizontal };
            foreach (var column in ShownColumns())
            {
                row.Children.Add(column.CreateCellView());
            }
            return new ViewCell { View = row };
        }

        IEnumerable<GridColumn> ShownColumns()
        {
            IEnumerable<GridColumn> columns = Columns;
            if (Columns.Count == 0 && AutoGenerateColumns)
            {
                columns = GenerateColumns();
            }
            return columns.Where(c => !c.IsHidden).ToList();
        }

        IEnumerable<GridColumn> GenerateColumns()
        {
            var type = ItemType();
            if (type == null)
            {
                return Enumerable.Empty<GridColumn>();
            }
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .Select(p => new GridTextColumn { HeaderText = p.Name, MappingName = p.Name })
                .ToList();
        }

        Type ItemType()
        {
            if (ItemsSource == null)
            {
                return null;
            }
            var enumerable = ItemsSource.GetType().GetInterfaces()
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            var type = enumerable?.GetGenericArguments()[0];
            if (type != null && type != typeof(object))
            {
                return type;
            }
            return ItemsSource.Cast<object>().FirstOrDefault(i => i != null)?.GetType();
        }
    }
}

namespace Syncfusion.Data
{
    public enum SummaryType
    {
        DoubleAggregate
    }

    /// <summary>The grid's records as the grid's own code counts them.</summary>
    public class DataSourceView
    {
        readonly Xamarin.Forms.ListView owner;

        internal DataSourceView(Xamarin.Forms.ListView owner)
        {
            this.owner = owner;
        }

        public IReadOnlyList<object> Records
        {
            get
            {
                var items = owner.ItemsSource;
                if (items == null)
                {
                    return new List<object>();
                }
                return items.Cast<object>().ToList();
            }
        }
    }
}
