/*
 * Shared MEF view that exposes its data grid to UserRoleMgrVM through a static field, binds the
 * view model outside the designer, and handles the header checkbox that sets the choice checkboxes
 * of the listed roles.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using RIASvc.Web.EntityModel;
using SystemApp.ViewModels;

namespace SystemApp.Views
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class UserRoleMgr : UserControl
    {
        [ImportingConstructor]
        public UserRoleMgr(UserRoleMgrVM viewModel)
        {
            InitializeComponent();
            UserRoleMgrVM._dataGrid = dataGrid;
            if (!CommonSL.BaseViewModel.IsInDesignModeStatic)
            {
                this.DataContext = viewModel;
            }
        }
        private void chChoiceHeader_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox chHeader = (CheckBox)sender;
                bool isChecked = chHeader.IsChecked.Value;
                foreach (T_ROLE role in dataGrid.ItemsSource)
                {
                    // A row whose first-column cell yields no element is skipped, so only
                    // checkboxes that exist at this moment change; a non-T_ROLE item or a null
                    // IsChecked throws and ends in the catch below.
                    FrameworkElement fe = dataGrid.Columns[0].GetCellContent(role);
                    if (fe == null)
                        continue;

                    CheckBox cb = fe.FindName("cbChoice") as CheckBox;
                    if (null != cb)
                        cb.IsChecked = isChecked;
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show("系统错误:" + ex.Message);
            }
        }
    }
}
