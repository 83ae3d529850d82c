/*
 * Fills the panel view model with three fixed sample report items and preselects the third. Only
 * the first item has a file name and an image path. The other two pass an empty path.
 */
using MiraNeoInterfaces;
using ReportingEngine;
using System.Collections.ObjectModel;

namespace ReportingGUI
{
    public class MockReportingItems : PanelReportingViewModel
    {
        public MockReportingItems() : base()
        {
            var item1 = new ReportItem()
            {
                Text = "text 1 wef sd werogi weroiug weirg oisugo iuwergo uwergoui weoigru woiegru oiweug oiweurg ouwe g",
                Title = "title 1",
                FileName = @"Report_Add_Image.png",
            };

            var item2 = new ReportItem()
            {
                Text = "text 2",
                Title = "title 2"
            };

            var item3 = new ReportItem()
            {
                Text = "text 3",
                Title = "title 3"
            };

            // Assigning ReportItems fills the backing field, so the getter's lazy lookup through
            // GetReportItems never runs for this instance.
            ReportItems = new ObservableCollection<IReportItemVisualizable>()
            {
                new ReportItemVisualizable(item1,@"images/Report_Add_Image.png"),
                new ReportItemVisualizable(item2,string.Empty),
                new ReportItemVisualizable(item3,string.Empty)
            };

            // The cast succeeds because index 2 holds a ReportItemVisualizable created just above.
            // SelectedItem is typed to that concrete class rather than the interface.
            SelectedItem = (ReportItemVisualizable)ReportItems[2];
        }
    }
}
