/*
 * Shared MEF view whose constructor gives OrgUserMgrVM static access to its two data grids and
 * three tab controls, then, outside the designer, binds the injected view model and routes grid
 * mouse-up clicks to it.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using SystemApp.ViewModels;

namespace SystemApp.Views
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class OrgUserMgr : UserControl
    {
        [ImportingConstructor]
        public OrgUserMgr(OrgUserMgrVM viewModel)
        {
            InitializeComponent();
            
            OrgUserMgrVM._orgDataGrid = orgDataGrid;
            OrgUserMgrVM._userDataGrid = userDataGrid;

            OrgUserMgrVM._orgTab = orgTab;
            OrgUserMgrVM._userTab = userTab;
            OrgUserMgrVM._tabControl = tabControl;

            if (!CommonSL.BaseViewModel.IsInDesignModeStatic)
            {
                this.DataContext = viewModel;
                orgDataGrid.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(viewModel.orgDataGrid_MouseLeftButtonUp);
                userDataGrid.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(viewModel.userDataGrid_MouseLeftButtonUp);
            }
            // Unlike DataContext and the grid handlers, these hooks are attached in design mode
            // too; the view model's Loaded and UnLoaded run each time the control enters or leaves
            // the visual tree.
            Loaded += (s, e) => viewModel.Loaded();
            Unloaded += (s, e) => viewModel.UnLoaded();
        }
    }
}
