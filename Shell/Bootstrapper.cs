using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.ServiceModel.DomainServices.Client;
using System.Windows.Controls;
using CommonSL;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using RIASvc.Services;
using RIASvc.Web;
using RIASvc.Web.EntityModel;

namespace Shell
{
    /// <summary>
    /// The shell's part of the system: starts the server, signs in, loads the cache, composes the
    /// module and the libraries with MEF and initializes the modules; then shows the views that the
    /// modules registered in the region RegionMain.
    /// </summary>
    public class Bootstrapper
    {
        public const string RegionMain = "RegionMain";

        public CompositionContainer Container { get; private set; }
        public RegionManager RegionManager { get; private set; }

        /// <summary>The shell's RegionMain: it shows one view at a time.</summary>
        public ContentControl Region { get; private set; }

        /// <summary>Starts the system and initializes every module.</summary>
        public void Run()
        {
            RIADomainService.Start();
            SignIn("admin");
            CacheSvc.LoadCache();

            Container = new CompositionContainer(new AggregateCatalog(
                new AssemblyCatalog(typeof(SystemApp.ModuleCode).Assembly),
                new AssemblyCatalog(typeof(SystemLib.Services.BaseSvc).Assembly)));
            RegionManager = new RegionManager();
            Region = new ContentControl();
            EventAggregatorRepository.EventAggregator = new EventAggregator();
            var batch = new CompositionBatch();
            batch.AddExportedValue<IRegionManager>(RegionManager);
            Container.Compose(batch);

            foreach (var module in Container.GetExportedValues<IModule>())
                module.Initialize();
        }

        /// <summary>The login's stand-in: the user as the server holds it becomes the signed-in user.</summary>
        private static void SignIn(string userId)
        {
            var context = new RIAContext();
            context.Load(context.GetQuery<T_USER>().Where(u => u.USER_ID == userId), op =>
            {
                var user = op.Entities.Single();
                UserParam.UserCurrent = new UserParam { UserId = user.USER_ID, OrgId = user.ORG_ID };
            }, null);
        }

        /// <summary>Creates the view from the container and shows it in the region, which loads it.</summary>
        public UserControl Show(Type viewType)
        {
            var view = (UserControl)Container.GetExports(viewType, null, null).First().Value;
            Region.Content = view;
            return view;
        }

        public T Show<T>() where T : UserControl
        {
            return (T)Show(typeof(T));
        }

        /// <summary>Shows each view registered in RegionMain in turn.</summary>
        public IEnumerable<UserControl> ShowViews()
        {
            return RegionManager.GetViews(RegionMain).Select(Show);
        }

        /// <summary>The view's name, and each list its view model holds with its count and first rows.</summary>
        public static string Describe(UserControl view)
        {
            var lines = new List<string> { view.GetType().Name };
            foreach (var property in view.DataContext.GetType().GetProperties())
            {
                if (property.PropertyType == typeof(string) || !typeof(IEnumerable).IsAssignableFrom(property.PropertyType)) continue;
                var list = property.GetValue(view.DataContext, null) as IEnumerable;
                if (list == null) continue;
                var rows = list.Cast<object>().ToList();
                lines.Add("  " + property.Name + ": " + rows.Count);
                lines.AddRange(rows.Take(3).Select(r => "    " + r));
            }
            return string.Join(Environment.NewLine, lines);
        }
    }
}
