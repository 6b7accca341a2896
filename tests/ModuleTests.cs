/*
 * Checks the module's wiring without driving any screen. The first test checks that every
 * registered view is shown by the shell with a view model. The second checks that every binding
 * path in each view's embedded XAML resolves to real properties by reflection. Check walks the
 * XAML tree recursively, carrying the type that bindings resolve against and switching to the row
 * type below a Columns element. Resolve follows a dotted path one property at a time and fails on
 * the first missing name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SystemApp.ViewModels;
using SystemApp.Views;
using Xunit;

namespace SystemApp.Tests
{
    public class ModuleTests
    {
        [Fact]
        public void EveryModuleRegistersItsViewAndTheShellShowsIt()
        {
            var shell = TestShell.Start();

            var views = shell.ShowViews().Select(v => new { Type = v.GetType(), Model = v.DataContext }).ToList();

            // Sorting by name keeps the comparison independent of the order in which views are
            // registered.
            Assert.Equal(new[] { typeof(ActionCodeMgr), typeof(CodeMgr), typeof(DirectionMgr), typeof(LogMgr), typeof(OrgUserMgr), typeof(RoleMgr) },
                views.Select(v => v.Type).OrderBy(t => t.Name));
            Assert.All(views, v => Assert.NotNull(v.Model));
        }

        /// <summary>
        /// Each binding of a view names a member of its view model, or, inside a grid's columns and
        /// a list's display paths, of the rows the grid or list shows.
        /// </summary>
        [Fact]
        public void EveryViewBindsToMembersOfItsViewModel()
        {
            var assembly = typeof(CodeMgr).Assembly;
            foreach (var resource in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml")))
            {
                var root = XElement.Load(assembly.GetManifestResourceStream(resource));
                // x:Class names the view's code-behind type. Its single constructor takes the view
                // model, and that parameter's type becomes the binding context.
                var viewType = assembly.GetType((string)root.Attribute(XName.Get("Class", "http://schemas.microsoft.com/winfx/2006/xaml")));
                var modelType = viewType.GetConstructors().Single().GetParameters().Single().ParameterType;
                Check(root, modelType, resource);
            }
        }

        private static void Check(XElement element, Type context, string where)
        {
            Type rows = null;
            foreach (var attribute in element.Attributes())
            {
                // Captures the path written right after "{Binding ". Bindings through ElementName
                // point at another element and are skipped, and so are bindings with no leading
                // path.
                var binding = Regex.Match(attribute.Value, @"^\{Binding\s+([\w.]+)");
                if (!binding.Success || attribute.Value.Contains("ElementName")) continue;
                var type = Resolve(context, binding.Groups[1].Value, where);
                // For ItemsSource, the T of the bound IEnumerable<T> becomes the row type; for a
                // List<T_CODE> that is T_CODE. Concat covers the case where the property's type is
                // IEnumerable<T> itself.
                if (attribute.Name.LocalName == "ItemsSource")
                    rows = type.GetInterfaces().Concat(new[] { type }).First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>)).GetGenericArguments()[0];
            }
            // Display and value paths name members of the rows, so they resolve against the row
            // type that an ItemsSource on the same element set.
            foreach (var path in new[] { "DisplayMemberPath", "SelectedValuePath" })
                if (element.Attribute(path) != null) Resolve(rows, (string)element.Attribute(path), where);
            foreach (var child in element.Elements())
                Check(child, child.Name.LocalName.EndsWith(".Columns") ? rows : context, where);
        }

        private static Type Resolve(Type type, string path, string where)
        {
            // A path "A.B" checks A on the given type, then B on A's property type.
            foreach (var name in path.Split('.'))
            {
                var property = type.GetProperty(name);
                Assert.True(property != null, where + ": " + type.Name + " has no " + name);
                type = property.PropertyType;
            }
            return type;
        }
    }
}
