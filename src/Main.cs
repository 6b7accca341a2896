using System.Windows;
using System.Windows.Browser;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Logging;
using Microsoft.Practices.Prism.MefExtensions.Modularity;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using System.ComponentModel.Composition;
using CommonSL;

namespace SystemApp
{
    /// <summary>
    /// MEF的模块导出属性：表示一个模块导出
    /// </summary>
    [ModuleExport("SystemApp.ModuleCode", typeof(ModuleCode))]
    public class ModuleCode : IModule
    {
        /// <summary>
        /// The region manager is filled in by MEF before Prism calls Initialize, so it is not null
        /// there.
        /// </summary>
        [Import]
        public IRegionManager regionManager;

        /// <summary>
        /// 这是先前 void ModuleCode(IServiceLocator svcLocator)构造函数的替代方法，
        /// 以前可以使用构造函数参数导入。
        /// </summary>
        /// <remarks>[ImportingConstructor]允许导入构造函数参数。但对于属性（而不是构造函数）导入，
        /// 必须使用[Import]。
        /// </remarks>
        public void Initialize()
        {
            // Registers CodeMgr with "RegionMain". The view is created when that region is shown,
            // not at this call.
            regionManager.RegisterViewWithRegion("RegionMain", typeof(Views.CodeMgr));
        }
    }
    /// <summary>
    /// MEF的模块导出属性：表示一个模块导出
    /// </summary>
    [ModuleExport("SystemApp.ModuleOrgUser", typeof(ModuleOrgUser))]
    public class ModuleOrgUser : IModule
    {
        /// <summary>
        /// The region manager is filled in by MEF before Prism calls Initialize.
        /// </summary>
        [Import]
        public IRegionManager regionManager;

        /// <summary>
        /// 这是先前 void ModuleCode(IServiceLocator svcLocator)构造函数的替代方法，
        /// 以前可以使用构造函数参数导入。
        /// </summary>
        /// <remarks>[ImportingConstructor]允许导入构造函数参数。但对于属性（而不是构造函数）导入，
        /// 必须使用[Import]。
        /// </remarks>
        public void Initialize()
        {
            // All of these modules target the same "RegionMain" name. The region name must match
            // the one defined in the shell.
            regionManager.RegisterViewWithRegion("RegionMain", typeof(Views.OrgUserMgr));
        }
    }

    /// <summary>
    /// MEF的模块导出属性：表示一个模块导出
    /// </summary>
    [ModuleExport("SystemApp.ModuleLog", typeof(ModuleLog))]
    public class ModuleLog : IModule
    {
        /// <summary>
        /// The region manager is filled in by MEF before Prism calls Initialize.
        /// </summary>
        [Import]
        public IRegionManager regionManager;

        /// <summary>
        /// 这是先前 void ModuleCode(IServiceLocator svcLocator)构造函数的替代方法，
        /// 以前可以使用构造函数参数导入。
        /// </summary>
        /// <remarks>[ImportingConstructor]允许导入构造函数参数。但对于属性（而不是构造函数）导入，
        /// 必须使用[Import]。
        /// </remarks>
        public void Initialize()
        {
            // Registers LogMgr with "RegionMain".
            regionManager.RegisterViewWithRegion("RegionMain", typeof(Views.LogMgr));
        }
    }
    /// <summary>
    /// MEF的模块导出属性：表示一个模块导出
    /// </summary>
    [ModuleExport("SystemApp.ModuleRole", typeof(ModuleRole))]
    public class ModuleRole : IModule
    {
        /// <summary>
        /// The region manager is filled in by MEF before Prism calls Initialize.
        /// </summary>
        [Import]
        public IRegionManager regionManager;

        /// <summary>
        /// 这是先前 void ModuleCode(IServiceLocator svcLocator)构造函数的替代方法，
        /// 以前可以使用构造函数参数导入。
        /// </summary>
        /// <remarks>[ImportingConstructor]允许导入构造函数参数。但对于属性（而不是构造函数）导入，
        /// 必须使用[Import]。
        /// </remarks>
        public void Initialize()
        {
            // Registers RoleMgr with "RegionMain".
            regionManager.RegisterViewWithRegion("RegionMain", typeof(Views.RoleMgr));
        }
    }
    /// <summary>
    /// MEF的模块导出属性：表示一个模块导出
    /// </summary>
    [ModuleExport("SystemApp.ModuleDirection", typeof(ModuleDirection))]
    public class ModuleDirection : IModule
    {
        /// <summary>
        /// The region manager is filled in by MEF before Prism calls Initialize.
        /// </summary>
        [Import]
        public IRegionManager regionManager;

        /// <summary>
        /// 这是先前 void ModuleCode(IServiceLocator svcLocator)构造函数的替代方法，
        /// 以前可以使用构造函数参数导入。
        /// </summary>
        /// <remarks>[ImportingConstructor]允许导入构造函数参数。但对于属性（而不是构造函数）导入，
        /// 必须使用[Import]。
        /// </remarks>
        public void Initialize()
        {
            // DirectionMgr is NonShared, so each time the region creates it, a new view is made
            // over the shared DirectionMgrVM.
            regionManager.RegisterViewWithRegion("RegionMain", typeof(Views.DirectionMgr));
        }
    }
    /// <summary>
    /// MEF的模块导出属性：表示一个模块导出
    /// </summary>
    [ModuleExport("SystemApp.ModuleActionCode", typeof(ModuleActionCode))]
    public class ModuleActionCode : IModule
    {
        /// <summary>
        /// The region manager is filled in by MEF before Prism calls Initialize.
        /// </summary>
        [Import]
        public IRegionManager regionManager;

        /// <summary>
        /// 这是先前 void ModuleCode(IServiceLocator svcLocator)构造函数的替代方法，
        /// 以前可以使用构造函数参数导入。
        /// </summary>
        /// <remarks>[ImportingConstructor]允许导入构造函数参数。但对于属性（而不是构造函数）导入，
        /// 必须使用[Import]。
        /// </remarks>
        public void Initialize()
        {
            // Registers ActionCodeMgr with "RegionMain".
            regionManager.RegisterViewWithRegion("RegionMain", typeof(Views.ActionCodeMgr));
        }
    }
}
