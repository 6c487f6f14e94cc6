// Stand-in for Xamarin.Forms' XAML support, which is not served here: builds a page's tree from its embedded
// .xaml at run time, sets the properties the stand-in has, binds "{Binding ...}" and wires event handlers.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    public enum XamlCompilationOptions
    {
        Compile
    }

    public class XamlCompilationAttribute : Attribute
    {
        /// <summary>
        /// Ignores its argument and changes nothing here, whereas in Xamarin.Forms it makes the
        /// XAML compile at build time.
        /// </summary>
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions)
        {
        }
    }

    public class XamlFilePathAttribute : Attribute
    {
        public XamlFilePathAttribute(string filePath)
        {
        }
    }

    public static class Extensions
    {
        private const string FormsNamespace = "http://xamarin.com/schemas/2014/forms";
        private static readonly XName ClassName = XName.Get("Class", "http://schemas.microsoft.com/winfx/2009/xaml");
        private static readonly XName NameName = XName.Get("Name", "http://schemas.microsoft.com/winfx/2009/xaml");
        /// <summary>
        /// Only a bare path with an optional single-quoted StringFormat is recognised;
        /// Xamarin.Forms bindings also accept modes, converters and sources.
        /// </summary>
        private static readonly Regex BindingPattern = new Regex(@"^\{Binding (\w+)(?:, StringFormat='(.*)')?\}$");

        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType) where TXaml : Page
        {
            var assembly = callingType.Assembly;
            var root = assembly.GetManifestResourceNames()
                .Select(name => XElement.Load(assembly.GetManifestResourceStream(name)))
                .First(element => (string) element.Attribute(ClassName) == callingType.FullName);
            Fill(view, root, view);
            view.Propagate(view.BindingContext);
            return view;
        }

        private static void Fill(object target, XElement element, Page page)
        {
            var type = target.GetType();
            // Attributes that name no event or property, or whose values are neither strings nor
            // primitives, are skipped here; Xamarin.Forms converts such values with type
            // converters.
            foreach (var attribute in element.Attributes())
            {
                var eventInfo = type.GetEvent(attribute.Name.LocalName);
                var property = type.GetProperty(attribute.Name.LocalName);
                var binding = BindingPattern.Match(attribute.Value);
                if (attribute.Name == NameName)
                    page.Names[attribute.Value] = target;
                else if (eventInfo != null)
                    eventInfo.AddEventHandler(target, Delegate.CreateDelegate(eventInfo.EventHandlerType, page, attribute.Value));
                else if (property != null && binding.Success)
                    ((BindableObject) target).Bindings.Add(new Binding(target, property, binding.Groups[1].Value,
                        binding.Groups[2].Success ? binding.Groups[2].Value : null));
                else if (property != null && (property.PropertyType == typeof(string) || property.PropertyType.IsPrimitive))
                    property.SetValue(target, Convert.ChangeType(attribute.Value, property.PropertyType, CultureInfo.InvariantCulture));
            }

            foreach (var child in element.Elements())
            {
                var propertyElement = child.Name.LocalName.Split('.');
                if (propertyElement.Length == 2)
                    type.GetProperty(propertyElement[1])?.SetValue(target, Create(child.Elements().First(), page));
                else if (target is Layout layout)
                    layout.Children.Add((View) Create(child, page));
                else
                    type.GetProperty("Content").SetValue(target, Create(child, page));
            }
        }

        private static object Create(XElement element, Page page)
        {
            if (element.Name.LocalName == nameof(DataTemplate))
                return new DataTemplate(() => Create(element.Elements().First(), page));

            var clrNamespace = element.Name.NamespaceName.Replace("clr-namespace:", "").Split(";assembly=");
            var type = element.Name.NamespaceName == FormsNamespace
                ? typeof(Page).Assembly.GetType("Xamarin.Forms." + element.Name.LocalName)
                : (clrNamespace.Length > 1 ? Assembly.Load(clrNamespace[1]) : page.GetType().Assembly)
                .GetType(clrNamespace[0] + "." + element.Name.LocalName);
            var instance = Activator.CreateInstance(type);
            Fill(instance, element, page);
            return instance;
        }
    }
}
