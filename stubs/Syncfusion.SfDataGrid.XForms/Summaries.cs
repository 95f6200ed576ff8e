// Stand-in for Syncfusion's SfDataGrid group summary rows (Syncfusion.SfDataGrid.XForms).
// They are held as set: nothing groups here, so they never show.
using System.Collections.ObjectModel;
using Syncfusion.Data;

namespace Syncfusion.SfDataGrid.XForms
{
    public class GridGroupSummaryRow
    {
        public bool ShowSummaryInRow { get; set; }

        public string Title { get; set; }

        public ObservableCollection<GridSummaryColumn> SummaryColumns { get; } = new ObservableCollection<GridSummaryColumn>();
    }

    public class GridSummaryColumn
    {
        public string Name { get; set; }

        public string MappingName { get; set; }

        public string Format { get; set; }

        public SummaryType SummaryType { get; set; }
    }
}
