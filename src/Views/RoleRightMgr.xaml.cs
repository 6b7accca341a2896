/*
 * Shared MEF view that stores its tab control in the static RoleRightMgrVM.tab, where the view
 * model can reach it, and binds the injected RoleRightMgrVM outside the designer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.MefExtensions.Modularity;
using SystemApp.ViewModels;

namespace SystemApp.Views
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class RoleRightMgr : UserControl
    {
        [ImportingConstructor]
        public RoleRightMgr(RoleRightMgrVM viewModel)
        {
            InitializeComponent();
            RoleRightMgrVM.tab = tab;
            if (!CommonSL.BaseViewModel.IsInDesignModeStatic)
            {
                this.DataContext = viewModel;
            }
        }
    }
}
