// Stand-in for the Silverlight 5 runtime's XAML loading (Application.LoadComponent, DataTemplate).
// It builds the elements this stand-in knows from the XAML kept in the view's assembly, with their
// names; an element it does not know passes its children on to the nearest one it knows. Event
// attributes (Click="SelectAll") are hooked to the view's method. Bindings are not evaluated, but
// for a DataGrid's ItemsSource="{Binding X}", which reads X of the grid's DataContext.
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Xml.Linq;

namespace System.Windows
{
    public class Application
    {
        /// <summary>Loads "/Assembly;component/Path.xaml" into the view that the XAML's root names.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            var parts = resourceLocator.OriginalString.TrimStart('/').Split(new[] { ";component/" }, StringSplitOptions.None);
            using (var stream = Assembly.Load(parts[0]).GetManifestResourceStream(parts[1]))
            {
                if (stream == null) throw new ArgumentException("No XAML resource " + resourceLocator.OriginalString);
                foreach (var child in XElement.Load(stream).Elements())
                    Xaml.Build(child, component, component);
            }
        }
    }

    public class DataTemplate : DependencyObject
    {
        internal XElement Root;

        /// <summary>Builds a new copy of the template's element tree.</summary>
        public DependencyObject LoadContent()
        {
            var holder = new ContentControl();
            Xaml.Build(Root, holder, null);
            return (DependencyObject)holder.Content;
        }
    }

    internal static class Xaml
    {
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        internal static void Build(XElement element, object owner, object view)
        {
            var made = Create(element);
            if (made == null)
            {
                foreach (var child in element.Elements()) Build(child, owner, view);
                return;
            }
            var fe = made as FrameworkElement;
            if (fe != null) fe.Name = (string)element.Attribute(X + "Name") ?? "";
            var source = Regex.Match((string)element.Attribute("ItemsSource") ?? "", @"^\{Binding\s+(\w+)");
            if (made is DataGrid && source.Success) ((DataGrid)made).ItemsSourcePath = source.Groups[1].Value;
            if (view != null)
            {
                foreach (var attribute in element.Attributes())
                {
                    var handler = made.GetType().GetEvent(attribute.Name.LocalName);
                    if (handler != null)
                        handler.AddEventHandler(made, Delegate.CreateDelegate(handler.EventHandlerType, view, attribute.Value));
                }
            }
            var template = made as DataTemplate;
            if (template != null)
                template.Root = element.Elements().First();
            else
                foreach (var child in element.Elements()) Build(child, made, view);
            Attach(owner, made);
        }

        private static object Create(XElement element)
        {
            var name = element.Name.LocalName;
            if (name.Contains(".")) return null;
            var ns = element.Name.NamespaceName;
            var assembly = typeof(Xaml).Assembly;
            Type type = null;
            if (ns.StartsWith("clr-namespace:"))
                type = assembly.GetType(ns.Substring(14).Split(';')[0] + "." + name);
            else
                type = assembly.GetType("System.Windows.Controls." + name) ?? assembly.GetType("System.Windows." + name);
            return type == null ? null : Activator.CreateInstance(type);
        }

        private static void Attach(object owner, object child)
        {
            if (owner is Panel && child is UIElement) ((Panel)owner).Children.Add((UIElement)child);
            else if (owner is UserControl && child is UIElement) ((UserControl)owner).Content = (UIElement)child;
            else if (owner is ContentControl) ((ContentControl)owner).Content = child;
            else if (owner is ItemsControl) ((ItemsControl)owner).Items.Add(child);
            else if (owner is DataGrid && child is DataGridColumn) ((DataGrid)owner).Columns.Add((DataGridColumn)child);
            else if (owner is DataGridTemplateColumn && child is DataTemplate) ((DataGridTemplateColumn)owner).CellTemplate = (DataTemplate)child;
            else if (owner is DataGridColumn) ((DataGridColumn)owner).Header = child;
        }
    }
}
