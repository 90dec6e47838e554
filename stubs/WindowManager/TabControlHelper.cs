// Stand-in for the host's CommonWpfControls tab helper.
namespace Lornevia.FormsAndControls.CommonWpfControls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public static class TabControlHelper
    {
        /// <summary>
        /// Gives the tab control the size of its largest tab, so it keeps one size when the tab changes.
        /// </summary>
        public static void AdjustToLargestTab(TabControl tabControl)
        {
            int selected = tabControl.SelectedIndex;
            double width = 0;
            double height = 0;
            for (int i = 0; i < tabControl.Items.Count; i++)
            {
                tabControl.SelectedIndex = i;
                tabControl.UpdateLayout();
                tabControl.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                width = Math.Max(width, tabControl.DesiredSize.Width);
                height = Math.Max(height, tabControl.DesiredSize.Height);
            }
            tabControl.SelectedIndex = selected;
            tabControl.MinWidth = width;
            tabControl.MinHeight = height;
        }
    }
}
