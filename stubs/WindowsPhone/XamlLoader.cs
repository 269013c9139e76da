// Stand-in for the phone's XAML parser: builds a component's tree from the XAML embedded in its assembly.
// Layout-only members and markup extensions, which the stand-ins don't have, are skipped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace WindowsPhone
{
    internal static class XamlLoader
    {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] Silverlight =
            { "System.Windows", "System.Windows.Controls", "System.Windows.Shapes", "System.Windows.Media", "System.Windows.Media.Animation" };

        /// <summary>Builds the XAML at "/Assembly;component/Path.xaml" onto the component.</summary>
        public static void Load(object component, Uri uri)
        {
            var names = new Dictionary<string, object>();
            Fill(component, Read(component.GetType().Assembly, uri.OriginalString.Split(";component/")[1]), component, names);
            if (component is FrameworkElement element) element.Names = names;
        }

        /// <summary>The page class of the XAML at the given path of the app, or null where there is none.</summary>
        public static Type PageType(string path)
        {
            var assembly = Application.Current.GetType().Assembly;
            var cls = (string)Read(assembly, path.TrimStart('/'))?.Attribute(X + "Class");
            return cls == null ? null : assembly.GetType(cls);
        }

        static XElement Read(Assembly assembly, string path)
        {
            using var stream = assembly.GetManifestResourceStream(path);
            return stream == null ? null : XDocument.Load(stream).Root;
        }

        static void Fill(object obj, XElement element, object component, Dictionary<string, object> names)
        {
            var type = obj.GetType();
            foreach (var a in element.Attributes())
            {
                var member = a.Name.LocalName.Split('.');
                if (a.IsNamespaceDeclaration || a.Value.StartsWith("{"))
                    continue;
                if (a.Name.Namespace == X)
                {
                    if (member[0] != "Name") continue;
                    names[a.Value] = obj;
                    if (obj is FrameworkElement named) named.Name = a.Value;
                }
                else if (member.Length == 2)
                {
                    var owner = Resolve(a.Name.Namespace == XNamespace.None ? element.GetDefaultNamespace() : a.Name.Namespace, member[0], component);
                    var setter = owner?.GetMethod("Set" + member[1]);
                    setter?.Invoke(null, new[] { obj, Convert(a.Value, setter.GetParameters()[1].ParameterType) });
                }
                else if (type.GetEvent(member[0]) is EventInfo e)
                    e.AddEventHandler(obj, Delegate.CreateDelegate(e.EventHandlerType, component, a.Value));
                else if (type.GetProperty(member[0]) is PropertyInfo p && p.CanWrite)
                    p.SetValue(obj, Convert(a.Value, p.PropertyType));
            }
            foreach (var child in element.Elements())
            {
                var member = child.Name.LocalName.Split('.');
                if (member.Length == 2)
                {
                    if (type.GetProperty(member[1]) is PropertyInfo p)
                        foreach (var value in child.Elements()) Put(obj, p, Create(value, component, names));
                }
                else
                    Put(obj, ContentProperty(type), Create(child, component, names));
            }
        }

        static object Create(XElement element, object component, Dictionary<string, object> names)
        {
            var type = Resolve(element.Name.Namespace, element.Name.LocalName, component);
            // An element whose type is not found is dropped with all its children; the phone's
            // parser fails on it.
            if (type == null) return null;
            var obj = Activator.CreateInstance(type);
            if (obj is Storyboard storyboard) storyboard.Scope = component as FrameworkElement;
            Fill(obj, element, component, names);
            return obj;
        }

        static void Put(object obj, PropertyInfo property, object value)
        {
            if (value == null || property == null) return;
            if (property.GetValue(obj) is IList list) list.Add(value);
            else property.SetValue(obj, value);
        }

        static PropertyInfo ContentProperty(Type type) =>
            type.GetCustomAttribute<ContentPropertyAttribute>() is ContentPropertyAttribute a ? type.GetProperty(a.Name) : null;

        static Type Resolve(XNamespace ns, string name, object component)
        {
            var clr = ns.NamespaceName.StartsWith("clr-namespace:") ? new[] { ns.NamespaceName.Substring(14).Split(';')[0] } : Silverlight;
            return clr.Select(n => typeof(XamlLoader).Assembly.GetType(n + "." + name) ?? component.GetType().Assembly.GetType(n + "." + name))
                      .FirstOrDefault(t => t != null);
        }

        /// <summary>A XAML attribute's text as a value of the given type.</summary>
        public static object Convert(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type == typeof(TimeSpan)) return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(object)) return text;
            // A type with no case here, such as a brush written as a color, makes ChangeType
            // throw; the phone's parser uses the type's converter.
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>The element and all below it, through each type's content property; visibleOnly leaves out collapsed ones.</summary>
        public static IEnumerable<object> Tree(object root, bool visibleOnly)
        {
            if (visibleOnly && root is UIElement { Visibility: Visibility.Collapsed }) yield break;
            yield return root;
            var value = ContentProperty(root.GetType())?.GetValue(root);
            foreach (var child in value is IList list ? list.Cast<object>() : value == null ? Enumerable.Empty<object>() : new[] { value })
                foreach (var o in Tree(child, visibleOnly))
                    yield return o;
        }
    }
}
