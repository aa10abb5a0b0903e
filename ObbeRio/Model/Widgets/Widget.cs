/*
 * Base for dashboard widgets: a grid position given by Row and Column plus spans, the dashboard it
 * belongs to, and shared display flags. The span-only constructor leaves the widget unplaced at
 * row and column -1, the positioned one places it, and the copy constructor keeps every setting
 * but issues a new Id.
 */
using Newtonsoft.Json;
using System;

namespace ObbeRio.Model
{
    [JsonObject]
    public class Widget
    {
        public string Id { get; set; }
        public string DashboardId { get; set; } = "";
        public EWidgetType Type { get; set; }
        public string Name { get; set; }
        public int Row { get; set; }
        public int Column { get; set; }
        public int RowSpan { get; set; }
        public int ColumnSpan { get; set; }
        public bool ShowName { get; set; }
        public bool ShowStatusImage { get; set; }
        public bool ConfirmBeforeControl { get; set; }

        /// <summary>
        /// Last row covered, inclusive, e.g. row 2 with span 3 covers rows 2 to 4.
        /// </summary>
        [JsonIgnore]
        public int LastRow { get { return Row + RowSpan - 1; } }
        [JsonIgnore]
        public int LastColumn { get { return Column + ColumnSpan - 1; } }

        /// <summary>
        /// These two tests are not opposites: a widget with only one of Row and Column negative has
        /// neither.
        /// </summary>
        [JsonIgnore]
        public bool HasNoLocation { get { return Row < 0 && Column < 0; } }
        [JsonIgnore]
        public bool HasLocation { get { return Row >=0 && Column >= 0; } }

        public Widget(int columnSpan, int rowSpan)
        {
            Id = Guid.NewGuid().ToString();
            Row = -1;
            Column = -1;
            RowSpan = rowSpan;
            ColumnSpan = columnSpan;

            ShowName = true;
            ShowStatusImage = true;
        }

        /// <summary>
        /// Arguments come as column, row, rowSpan, columnSpan, while the span-only constructor
        /// takes columnSpan first.
        /// </summary>
        public Widget(int column, int row, int rowSpan, int columnSpan)
        {
            Id = Guid.NewGuid().ToString();
            Row = row;
            Column = column;
            RowSpan = rowSpan;
            ColumnSpan = columnSpan;

            ShowName = true;
            ShowStatusImage = true;
        }

        public Widget(Widget widget)
        {
            Id = Guid.NewGuid().ToString();
            DashboardId = widget.DashboardId;
            Type = widget.Type;
            Name = widget.Name;
            Row = widget.Row;
            Column = widget.Column;
            RowSpan = widget.RowSpan;
            ColumnSpan = widget.ColumnSpan;
            ShowName = widget.ShowName;
            ShowStatusImage = widget.ShowStatusImage;
            ConfirmBeforeControl = widget.ConfirmBeforeControl;
        }

        [JsonConstructor]
        public Widget() { }
    }
}
