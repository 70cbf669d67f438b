using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace DiskStat
{
    /// <summary>
    /// Draws an up or down arrow at the right edge of a list column header to show the direction
    /// the list is sorted in.
    /// </summary>
    public class SortAdorner : Adorner
    {
        private static readonly Geometry AscendingArrow = Geometry.Parse("M 0 4 L 3.5 0 L 7 4 Z");
        private static readonly Geometry DescendingArrow = Geometry.Parse("M 0 0 L 3.5 4 L 7 0 Z");

        public ListSortDirection Direction { get; private set; }

        public SortAdorner(UIElement element, ListSortDirection direction)
            : base(element)
        {
            Direction = direction;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // No room for the arrow next to the header text.
            if (AdornedElement.RenderSize.Width < 20)
                return;

            TranslateTransform transform = new TranslateTransform(AdornedElement.RenderSize.Width - 15, (AdornedElement.RenderSize.Height - 5) / 2);
            drawingContext.PushTransform(transform);
            drawingContext.DrawGeometry(Brushes.Black, null, Direction == ListSortDirection.Ascending ? AscendingArrow : DescendingArrow);
            drawingContext.Pop();
        }
    }
}
