/*
 * Adds an attached IsEnabled property that makes the Delete key reset selected DataGrid cells to
 * their defaults. Turning the property on or off on a FrameworkElement adds or removes one shared
 * KeyUp handler. That handler walks the grid's selected cells and calls ResetToDefault on each
 * cell item that is a DynamicPropertyBase.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UI.Core.Controls;
using UI.Core.Factory.DynamicProperties;

namespace FMB.Configurator.DataTemplates
{
    public static class DeleteManager
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(DeleteManager), new FrameworkPropertyMetadata(false, OnIsEnabledChanged));

        /// <summary>
        /// One shared delegate instance, so the handler removed when IsEnabled turns false is the
        /// same one that was added.
        /// </summary>
        private static readonly KeyEventHandler KeyUpHandler = OnKeyUp;

        public static bool GetIsEnabled(DependencyObject d)
        {
            return (bool)d.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject d, bool value)
        {
            d.SetValue(IsEnabledProperty, value);
        }

        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as FrameworkElement;
            if (element == null)
            {
                return;
            }

            // Non-bool values count as false, and an unchanged value returns early, so a repeated
            // true does not add the handler a second time.
            bool oldValue = e.OldValue is bool
                            && (bool)e.OldValue;
            bool newValue = e.NewValue is bool
                            && (bool)e.NewValue;

            if (oldValue == newValue)
            {
                return;
            }

            if (oldValue)
            {
                element.KeyUp -= KeyUpHandler;
            }

            if (newValue)
            {
                element.KeyUp += KeyUpHandler;
            }

        }

        private static void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Delete)
            {
                return;
            }
            // Acts only when the event's Source is a DataGrid with a current item and at least one
            // selected cell; any other source is ignored.
            var dataGrid = e.Source as DataGrid;
            if (dataGrid != null)
            {
                if (dataGrid.CurrentItem == null)
                {
                    return;
                }
                var cells = dataGrid.SelectedCells;
                if (cells.Count == 0)
                {
                    return;
                }

                // Dispatcher processing stays suspended until the using block disposes the
                // returned handle, so queued work does not run between resets. A row with several
                // selected cells has its item reset once per cell.
                using (e.InputSource.Dispatcher.DisableProcessing())
                {
                    foreach (DataGridCellInfo cell in cells)
                    {
                        var dynamicProperty = cell.Item as DynamicPropertyBase;
                        if (dynamicProperty != null)
                        {
                            dynamicProperty.ResetToDefault();
                        }
                    }
                }
            }

        }
    }
}
