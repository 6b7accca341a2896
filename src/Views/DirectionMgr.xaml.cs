/*
 * Creates a new control for each import, with MEF injecting DirectionMgrVM, sets it as the
 * DataContext only outside design mode, and passes Loaded and Unloaded on to the view model.
 * Because DirectionMgrVM is exported as shared, every instance of this control gets the same view
 * model.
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
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class DirectionMgr : UserControl
    {
        /// <summary>
        /// 通过MEF获取ViewModel实例
        /// </summary>
        /// <param name="viewModel"></param>
        [ImportingConstructor]
        public DirectionMgr(DirectionMgrVM viewModel)
        {
            InitializeComponent();

            // 运行 Blend，会调用此构造方法。为避免在Blend中产生错误，故增加判断。
            if (BaseViewModel.IsInDesignModeStatic == false)
            {
                this.DataContext = viewModel;
            }

            this.Loaded += (s, e) =>
            {
                viewModel.Loaded();
            };

            // The shared view model outlives this control; its UnLoaded relocks the form for the
            // next instance.
            this.Unloaded += (s, e) =>
            {
                viewModel.UnLoaded();
            };
        }
    }
}
