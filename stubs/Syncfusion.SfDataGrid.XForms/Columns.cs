// Stand-in for Syncfusion's SfDataGrid columns and group summaries (Syncfusion.SfDataGrid.XForms).
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    /// <summary>A column shown in each row as "HeaderText: value", formatted with Format when set.</summary>
    public class GridColumn
    {
        public string HeaderText { get; set; }

        public string MappingName { get; set; }

        public string Format { get; set; }

        public bool IsHidden { get; set; }

        public bool AllowSorting { get; set; }

        public double CellTextSize { get; set; }

        internal virtual View CreateCellView()
        {
            var label = new Label();
            var format = Escape(HeaderText) + ": {0" + (string.IsNullOrEmpty(Format) ? "" : ":" + Format) + "}";
            label.SetBinding(Label.TextProperty, new Binding(MappingName ?? ".", stringFormat: format));
            return label;
        }

        static string Escape(string text)
        {
            return (text ?? "").Replace("{", "{{").Replace("}", "}}");
        }
    }

    public class GridTextColumn : GridColumn
    {
    }

    /// <summary>A column whose cell is a switch bound two-way to the row item's MappingName property.</summary>
    public class GridSwitchColumn : GridColumn
    {
        internal override View CreateCellView()
        {
            var cell = new StackLayout { Orientation = StackOrientation.Horizontal };
            cell.Children.Add(new Label { Text = HeaderText + ":" });
            var toggle = new Switch();
            toggle.SetBinding(Switch.IsToggledProperty, new Binding(MappingName, BindingMode.TwoWay));
            cell.Children.Add(toggle);
            return cell;
        }
    }
}
