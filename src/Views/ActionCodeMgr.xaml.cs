/*
 * View for action codes, created anew for each import, that takes its view model from MEF, binds
 * it outside design mode and forwards Loaded and Unloaded to it. Its SelectAll handler copies the
 * header checkbox state to the checkbox in every generated row of actionCodeDataGrid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.ComponentModel.Composition;
using CommonSL;
using System.Windows.Controls.Primitives;
using RIASvc.Web.EntityModel;
using SystemApp.ViewModels;

namespace SystemApp.Views
{
    [Export(typeof(ActionCodeMgr)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ActionCodeMgr : UserControl
    {
        [ImportingConstructor]
        public ActionCodeMgr(ActionCodeMgrVM viewModel)
        {
            InitializeComponent();
            if (!CommonSL.BaseViewModel.IsInDesignModeStatic)
            {
                this.DataContext = viewModel;
            }
            // The view model's Loaded and UnLoaded run each time this control enters or leaves the
            // visual tree.
            this.Loaded += (s, e) => viewModel.Loaded();
            this.Unloaded += (s, e) => viewModel.UnLoaded();
        }

        private void SelectAll(object sender, RoutedEventArgs e)
        {
            try
            {
                // A null IsChecked makes Value throw, and the catch below shows that error.
                bool isChecked = (sender as CheckBox).IsChecked.Value;
                foreach (T_ACTION_CODE item in actionCodeDataGrid.ItemsSource)
                {
                    var cell = actionCodeDataGrid.Columns[0].GetCellContent(item);
                    // Rows without a generated cell keep their old state.
                    if (cell == null)
                    {
                        continue;
                    }
                    CheckBox cb = cell.FindName("cbChoice") as CheckBox;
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
