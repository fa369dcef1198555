// Stand-in for the Windows Phone SDK's XAML loader: creates the elements of a view and sets their attributes
// (simple values, events to the root's handlers, x:Name, {Binding Path[, Converter={StaticResource key}]},
// {StaticResource key}) and property elements (X.Resources, lists such as Application.ApplicationLifetimeObjects,
// attached ones such as the toolkit's GestureService.GestureListener).
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class XamlLoader
    {
        private const string X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal static string ClassOf(Stream xaml) => (string)XElement.Load(xaml).Attribute(XName.Get("Class", X));

        /// <summary>Fills the root object from the view; its x:Names become the root's names.</summary>
        internal static void Load(object root, Stream xaml)
        {
            var names = new Dictionary<string, object>();
            Fill(root, XElement.Load(xaml), new View(root, names));
            if (root is FrameworkElement element)
                element.names = names;
        }

        private class View
        {
            internal View(object root, Dictionary<string, object> names) { Root = root; Names = names; }

            internal object Root { get; }
            internal Dictionary<string, object> Names { get; }
            internal List<object> Open { get; } = new List<object>();
        }

        private static object Create(XElement xml, View view)
        {
            var o = Activator.CreateInstance(TypeOf(xml.Name));
            Fill(o, xml, view);
            return o;
        }

        private static void Fill(object o, XElement xml, View view)
        {
            view.Open.Insert(0, o);
            foreach (var attribute in xml.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                if (attribute.Name == XName.Get("Name", X))
                {
                    view.Names[attribute.Value] = o;
                    o.GetType().GetProperty("Name", Members).SetValue(o, attribute.Value);
                }
                else if (attribute.Name.Namespace != X)
                    Set(o, attribute.Name.LocalName, attribute.Value, view);
            }
            foreach (var child in xml.Elements())
            {
                var dot = child.Name.LocalName.IndexOf('.');
                if (dot < 0)
                    AddChild(o, Create(child, view));
                else
                    SetPropertyElement(o, child, child.Name.LocalName.Substring(dot + 1), view);
            }
            view.Open.RemoveAt(0);
        }

        private static void Set(object o, string name, string value, View view)
        {
            var evt = o.GetType().GetEvent(name);
            if (evt != null)
            {
                evt.AddEventHandler(o, Delegate.CreateDelegate(evt.EventHandlerType, view.Root, value));
                return;
            }
            var property = o.GetType().GetProperty(name) ?? throw new InvalidOperationException(o.GetType().Name + " has no " + name);
            // Only these two exact forms are recognised; any other markup extension, or extra
            // spaces, falls through to a plain conversion of the text.
            var binding = Regex.Match(value, @"^\{Binding (\w+)(?:, Converter=\{StaticResource (\w+)\})?\}$");
            var resource = Regex.Match(value, @"^\{StaticResource (\w+)\}$");
            if (binding.Success)
            {
                var expression = new BindingExpression((FrameworkElement)o, property, new Binding(binding.Groups[1].Value)
                {
                    Converter = binding.Groups[2].Success ? (IValueConverter)Lookup(binding.Groups[2].Value, view) : null
                });
                ((FrameworkElement)o).bindings.Add(expression);
                expression.Update();
            }
            else if (resource.Success)
                property.SetValue(o, Lookup(resource.Groups[1].Value, view));
            else
                property.SetValue(o, Convert(value, property.PropertyType));
        }

        private static object Convert(string value, Type type)
        {
            if (type.IsEnum)
                return Enum.Parse(type, value);
            if (type == typeof(Brush))
                return new SolidColorBrush((Color)typeof(Colors).GetProperty(value).GetValue(null));
            return type == typeof(object) ? value : System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>A resource of the elements being built, innermost first, else of the application.</summary>
        private static object Lookup(string key, View view)
        {
            foreach (var o in view.Open)
            {
                var resources = (o as FrameworkElement)?.Resources ?? (o as Application)?.Resources;
                if (resources != null && resources.TryGetValue(key, out var found))
                    return found;
            }
            return Application.Current.Resources[key];
        }

        private static void SetPropertyElement(object o, XElement xml, string name, View view)
        {
            var property = o.GetType().GetProperty(name);
            foreach (var child in xml.Elements())
            {
                var value = Create(child, view);
                if (property == null)
                    TypeOf(XName.Get(xml.Name.LocalName.Split('.')[0], xml.Name.NamespaceName))
                        .GetMethod("Set" + name).Invoke(null, new[] { o, value });
                else if (property.GetValue(o) is IDictionary dictionary)
                    dictionary.Add((string)child.Attribute(XName.Get("Key", X)) ?? (string)child.Attribute(XName.Get("Name", X)), value);
                else if (property.GetValue(o) is IList list)
                    list.Add(value);
                else
                    property.SetValue(o, value);
            }
        }

        private static void AddChild(object o, object child)
        {
            if (o is Panel panel)
                panel.Children.Add((UIElement)child);
            else
                (o.GetType().GetProperty("Content") ?? o.GetType().GetProperty("Child")).SetValue(o, child);
        }

        /// <summary>clr-namespace types from the loaded assemblies; the presentation namespace from this SDK.</summary>
        private static Type TypeOf(XName name)
        {
            var ns = name.NamespaceName;
            var type = ns.StartsWith("clr-namespace:")
                ? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(ns.Substring(14).Split(';')[0] + "." + name.LocalName)).FirstOrDefault(t => t != null)
                : typeof(XamlLoader).Assembly.GetExportedTypes().FirstOrDefault(t => t.Name == name.LocalName && t.Namespace.StartsWith("System.Windows"));
            // A presentation-namespace element is matched by its short name among this assembly's
            // System.Windows types; the XML namespace itself is not checked, unlike the real XAML
            // parser.
            return type ?? throw new InvalidOperationException("Unknown element " + name);
        }
    }
}
