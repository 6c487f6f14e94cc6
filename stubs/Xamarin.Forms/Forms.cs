// Stand-in for Xamarin.Forms, which is not served here: only the members that Elvovan's pages, their XAML,
// App, HeartViewModel and stubs/Host use. It draws nothing; stubs/Host prints the pages as text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class BindableObject
    {
        private object _bindingContext;
        private bool _ownBindingContext;
        internal readonly List<Binding> Bindings = new List<Binding>();

        public object BindingContext
        {
            get => _bindingContext;
            set
            {
                _ownBindingContext = true;
                Propagate(value);
            }
        }

        public virtual IEnumerable<BindableObject> LogicalChildren => [];

        internal void Propagate(object bindingContext)
        {
            _bindingContext = bindingContext;
            foreach (var binding in Bindings) binding.Apply(bindingContext);
            foreach (var child in LogicalChildren.Where(c => !c._ownBindingContext)) child.Propagate(bindingContext);
        }
    }

    internal class Binding(object target, PropertyInfo property, string path, string stringFormat)
    {
        private INotifyPropertyChanged _source;

        public void Apply(object source)
        {
            if (_source != null) _source.PropertyChanged -= SourcePropertyChanged;
            _source = source as INotifyPropertyChanged;
            if (_source != null) _source.PropertyChanged += SourcePropertyChanged;
            Update(source);
        }

        private void SourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == path) Update(sender);
        }

        private void Update(object source)
        {
            var value = source?.GetType().GetProperty(path)?.GetValue(source);
            if (stringFormat != null) value = string.Format(stringFormat, value);
            else if (property.PropertyType == typeof(string)) value = value?.ToString();
            property.SetValue(target, value);
        }
    }

    public readonly record struct Color(string Hex)
    {
        /// <summary>
        /// Keeps the hex text as given without parsing it, so two colours are equal only when their
        /// strings match; Xamarin.Forms parses it into colour components.
        /// </summary>
        public static Color FromHex(string hex) => new Color(hex);

        public override string ToString() => Hex;
    }

    public class VisualElement : BindableObject
    {
        public Color BackgroundColor { get; set; }
    }

    public class View : VisualElement
    {
    }

    public class Label : View
    {
        public string Text { get; set; }
    }

    public class Image : View
    {
        public string Source { get; set; }
    }

    public class Button : View
    {
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler Clicked;

        public void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty);
    }

    public class Layout : View
    {
        public IList<View> Children { get; } = new List<View>();
        public override IEnumerable<BindableObject> LogicalChildren => Children;
    }

    public class StackLayout : Layout
    {
    }

    public class Grid : Layout
    {
    }

    public class ScrollView : View
    {
        public View Content { get; set; }
        public override IEnumerable<BindableObject> LogicalChildren => Content is null ? [] : [Content];
    }

    public class ListView : View
    {
        private object _selectedItem;

        public IEnumerable ItemsSource { get; set; }
        public DataTemplate ItemTemplate { get; set; }
        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        public object SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (Equals(_selectedItem, value)) return;
                _selectedItem = value;
                ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(value));
            }
        }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem) => SelectedItem = selectedItem;

        public object SelectedItem { get; }
    }

    public class TextCell : BindableObject
    {
        public string Text { get; set; }
        public string Detail { get; set; }
    }

    public class DataTemplate
    {
        private readonly Func<object> _loadTemplate;

        public DataTemplate(Func<object> loadTemplate) => _loadTemplate = loadTemplate;

        public object CreateContent() => _loadTemplate();
    }

    public class Page : VisualElement
    {
        internal readonly Dictionary<string, object> Names = new Dictionary<string, object>();

        public string Title { get; set; }
        public INavigation Navigation { get; internal set; }

        /// <summary>
        /// Writes the alert to the console and completes at once, whereas Xamarin.Forms shows a
        /// dialog and completes when it is dismissed.
        /// </summary>
        public Task DisplayAlert(string title, string message, string cancel)
        {
            Console.WriteLine($"[{title}] {message} [{cancel}]");
            return Task.CompletedTask;
        }

        protected virtual void OnAppearing()
        {
        }

        public void SendAppearing() => OnAppearing();
    }

    public class ContentPage : Page
    {
        public View Content { get; set; }
        public override IEnumerable<BindableObject> LogicalChildren => Content is null ? [] : [Content];
    }

    public interface INavigation
    {
        Task PushAsync(Page page);
        Task PopAsync();
    }

    public class NavigationPage : Page, INavigation
    {
        private readonly Stack<Page> _pages = new Stack<Page>();

        public NavigationPage(Page root) => Add(root);

        public Page CurrentPage => _pages.Peek();

        /// <summary>
        /// Raises Appearing on the pushed page but never Disappearing on the one it covers, unlike
        /// Xamarin.Forms, which raises both; PopAsync likewise skips Disappearing on the popped
        /// page.
        /// </summary>
        public Task PushAsync(Page page)
        {
            Add(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task PopAsync()
        {
            if (_pages.Count > 1)
            {
                _pages.Pop();
                CurrentPage.SendAppearing();
            }

            return Task.CompletedTask;
        }

        private void Add(Page page)
        {
            page.Navigation = this;
            _pages.Push(page);
        }
    }

    public class Application
    {
        public Page MainPage { get; set; }
    }

    public static class Device
    {
        /// <summary>
        /// Runs the callback on a thread-pool thread, whereas Xamarin.Forms calls it on the UI
        /// thread.
        /// </summary>
        public static void StartTimer(TimeSpan interval, Func<bool> callback) =>
            Task.Run(async () =>
            {
                do await Task.Delay(interval);
                while (callback());
            });
    }

    public static class DependencyService
    {
        private static readonly Dictionary<Type, object> Services = new Dictionary<Type, object>();

        public static void RegisterSingleton<T>(T service) where T : class => Services[typeof(T)] = service;

        public static T Resolve<T>() where T : class => (T) Services[typeof(T)];
    }

    public static class NameScopeExtensions
    {
        /// <summary>
        /// An unknown name throws KeyNotFoundException here, whereas Xamarin.Forms returns null.
        /// </summary>
        public static T FindByName<T>(this Page page, string name) => (T) page.Names[name];
    }
}
