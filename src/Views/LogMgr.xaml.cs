/*
 * Code-behind of the log screen: it binds the shared view model outside design mode, hands its
 * grid to LogMgrVM._logDataGrid for batch delete, and forwards Loaded and Unloaded to the view
 * model. SelectAll copies the header checkbox state onto each row's cbChoice box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using SystemApp.ViewModels;
using System.ComponentModel.Composition;
using CommonSL;
using RIASvc.Web.EntityModel;

namespace SystemApp.Views
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class LogMgr : UserControl
    {
        [ImportingConstructor]
        public LogMgr(LogMgrVM viewModel)
        {
            InitializeComponent();
            // Must run before any batch delete, since MethodDeleteSelect reads this static field.
            LogMgrVM._logDataGrid = logDataGrid;
            if (!BaseViewModel.IsInDesignModeStatic)
            {
                this.DataContext = viewModel;
            }
            this.Loaded += (s, e) => viewModel.Loaded();
            this.Unloaded += (s, e) => viewModel.UnLoaded();
        }

        private void SelectAll(object sender, RoutedEventArgs e)
        {
            try
            {
                // A null IsChecked makes this cast throw; the catch reports that and any other
                // error as a message.
                bool isChecked = (bool)(sender as CheckBox).IsChecked;
                foreach (T_LOGGER obj in logDataGrid.ItemsSource)
                {
                    // Rows without generated cell content are skipped, so their checkboxes keep
                    // their state.
                    FrameworkElement cellContent = logDataGrid.Columns[0].GetCellContent(obj);
                    if (cellContent == null)
                        continue;
                    var cb = cellContent.FindName("cbChoice") as CheckBox;
                    if (cb != null)
                    {
                        cb.IsChecked = isChecked;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("操作错误:" + ex.Message);
            }
        }
    }
}
