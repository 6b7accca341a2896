/*
 * View for organisation images, created anew for each import, which binds the view model supplied
 * by MEF as its DataContext except in design mode.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.ComponentModel.Composition;
using SystemApp.ViewModels;
using CommonSL;

namespace SystemApp.Views
{
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class OrgImage : UserControl
    {
        [ImportingConstructor]
        public OrgImage(OrgImageVM viewModel)
        {
            InitializeComponent();
            if (!CommonSL.BaseViewModel.IsInDesignModeStatic)
            {
                this.DataContext = viewModel;
            }
        }
    }
}
