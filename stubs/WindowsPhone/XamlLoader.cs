// Stand-in for the Windows Phone 8 platform (Silverlight's XAML parser, behind
// Application.LoadComponent): builds the element tree of an embedded XAML file. See README.md.
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;
using Microsoft.Phone.Controls;

namespace System.Windows
{
    internal static class XamlLoader
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        internal static void Load(object component, Stream xaml)
        {
            Fill(component, XElement.Load(xaml), component);
        }

        /// <summary>
        /// Sets the element's attributes, hooks its events to the component's methods, and adds
        /// its children. Markup extensions, attached and namespaced attributes, and properties
        /// that the stand-in doesn't hold are the phone's theme and layout: they are passed over.
        /// </summary>
        private static void Fill(object element, XElement xml, object component)
        {
            Type type = element.GetType();
            foreach (XAttribute attribute in xml.Attributes())
            {
                string name = attribute.Name.LocalName, value = attribute.Value;
                if (attribute.Name == X + "Name")
                {
                    ((FrameworkElement)element).Name = value;
                    ((FrameworkElement)component).Names.Add((FrameworkElement)element);
                }
                if (attribute.IsNamespaceDeclaration || attribute.Name.Namespace != XNamespace.None || name.Contains('.') || value.StartsWith("{"))
                    continue;
                EventInfo handler = type.GetEvent(name);
                if (handler != null)
                {
                    MethodInfo method = component.GetType().GetMethod(value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        ?? throw new InvalidOperationException($"{component.GetType().Name} has no method {value} for {name}.");
                    handler.AddEventHandler(element, Delegate.CreateDelegate(handler.EventHandlerType, component, method));
                }
                else if (type.GetProperty(name) is PropertyInfo property && property.CanWrite)
                {
                    property.SetValue(element, Convert(value, property.PropertyType));
                }
            }
            foreach (XElement child in xml.Elements())
            {
                if (!child.Name.LocalName.Contains('.'))
                    AddChild(element, Create(child, component));
                else if (type.GetProperty(child.Name.LocalName.Split('.')[1])?.GetValue(element) is IList list)
                    foreach (XElement item in child.Elements())
                        list.Add(Create(item, component));
            }
        }

        /// <summary>
        /// The default XAML namespace is System.Windows.Controls; "clr-namespace:NS;assembly=A"
        /// is NS, in the stand-in or in the app.
        /// </summary>
        private static object Create(XElement xml, object component)
        {
            string ns = xml.Name.NamespaceName == Presentation ? "System.Windows.Controls" : xml.Name.NamespaceName.Split(':', ';')[1];
            string name = ns + "." + xml.Name.LocalName;
            object element = Activator.CreateInstance(typeof(XamlLoader).Assembly.GetType(name) ?? component.GetType().Assembly.GetType(name, true));
            Fill(element, xml, component);
            return element;
        }

        private static void AddChild(object parent, object child)
        {
            switch (parent)
            {
                case Panel panel: panel.Children.Add((UIElement)child); break;
                case Border border: border.Child = (UIElement)child; break;
                case ContentControl control: control.Content = child; break;
                case Pivot pivot: pivot.Items.Add(child); break;
                default: throw new NotSupportedException($"{parent.GetType().Name} holds no children.");
            }
        }

        /// <summary>
        /// Text, numbers, bool, enums, and a colour name or #AARRGGBB as a brush.
        /// </summary>
        private static object Convert(string value, Type type)
        {
            if (type == typeof(Brush))
            {
                return new SolidColorBrush(value.StartsWith("#")
                    ? Color.FromArgb(Hex(value, 1), Hex(value, 3), Hex(value, 5), Hex(value, 7))
                    : (Color)typeof(Colors).GetProperty(value).GetValue(null));
            }
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsEnum ? Enum.Parse(type, value) : System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private static byte Hex(string value, int index)
        {
            return byte.Parse(value.Substring(index, 2), NumberStyles.HexNumber);
        }
    }
}
