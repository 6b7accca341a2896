/*
 * View for maintaining roles, created anew for each import, which binds its MEF-supplied view
 * model outside design mode and forwards its Loaded and Unloaded events to it.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using CommonSL;
using SystemApp.ViewModels;
using System.Windows;

namespace SystemApp.Views
{
    #region 系统配置->角色维护 RoleMgr

    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class RoleMgr : UserControl
    {
        [ImportingConstructor]
        public RoleMgr(RoleMgrVM viewModel)
        {
            InitializeComponent();
            if (!CommonSL.BaseViewModel.IsInDesignModeStatic)
            {
                this.DataContext = viewModel;
            }
            this.Loaded += (s, e) => viewModel.Loaded();
            this.Unloaded += (s, e) => viewModel.UnLoaded();
        }
    }
    #endregion
}
