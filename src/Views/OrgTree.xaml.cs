/*
 * Shared MEF view that hands its tree control to the static OrgTreeVM._treeView and, outside the
 * designer, binds the injected OrgTreeVM as its DataContext.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using SystemApp.ViewModels;

namespace SystemApp.Views
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class OrgTree : UserControl
    {
        [ImportingConstructor]
        public OrgTree(OrgTreeVM viewModel)
        {
            InitializeComponent();
            OrgTreeVM._treeView = treeView;
            if (!CommonSL.BaseViewModel.IsInDesignModeStatic)
            {
                this.DataContext = viewModel;
            }
        }
    }
}
