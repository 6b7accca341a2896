using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel.DomainServices.Client;
using System.Windows;
using System.Windows.Controls.Primitives;
using RIASvc.Web;
using RIASvc.Web.EntityModel;
using Shell;
using Xunit;

// The module keeps state in statics (the signed-in user, the cache, the views' controls), as the
// one application in a browser does, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SystemApp.Tests
{
    /// <summary>Starts the system as the shell does, on a freshly seeded server.</summary>
    public static class TestShell
    {
        public static Bootstrapper Start()
        {
            MessageBox.Answer = MessageBoxResult.OK;
            MessageBox.LastText = null;
            var shell = new Bootstrapper();
            shell.Run();
            return shell;
        }

        /// <summary>The rows of a table as the server holds them now.</summary>
        public static List<T> ServerRows<T>() where T : Entity
        {
            var context = new RIAContext();
            List<T> rows = null;
            context.Load(context.GetQuery<T>(), op => rows = op.Entities.ToList(), null);
            return rows;
        }

        /// <summary>The contents of the log rows written under that operation name.</summary>
        public static List<string> Logged(string operationName)
        {
            return ServerRows<T_LOGGER>().Where(l => l.OPERATION_NAME == operationName).Select(l => l.OPERATION_CONTENT).ToList();
        }

        /// <summary>Runs the step while the server can't be reached.</summary>
        public static void ServerDown(System.Action step)
        {
            var server = WebDomainClient.Host;
            WebDomainClient.Host = null;
            try { step(); }
            finally { WebDomainClient.Host = server; }
        }

        /// <summary>Clicks a button or box as the user does.</summary>
        public static void Click(ButtonBase button)
        {
            typeof(ButtonBase).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(button, null);
        }
    }
}
