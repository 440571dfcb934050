// Stand-in for Xamarin.Forms (not served here): only the types and members this app uses. Nothing is
// drawn, but what Xamarin.Forms does for the code is done for real: bindable properties, bindings
// that follow INotifyPropertyChanged, commands, behaviours, DependencyService and Device timers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource }
    public enum TargetPlatform { Other, iOS, Android }
    public enum TargetIdiom { Unsupported, Phone }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public readonly record struct Color(double R, double G, double B, double A)
    {
        public static readonly Color Default = new Color(-1, -1, -1, -1);
        public static readonly Color Transparent = new Color(1, 1, 1, 0);
        public static readonly Color Black = new Color(0, 0, 0, 1);
        public static readonly Color Gray = new Color(0.5, 0.5, 0.5, 1);
        public static readonly Color Green = new Color(0, 0.5, 0, 1);
        public static readonly Color Red = new Color(1, 0, 0, 1);

        /// <summary>
        /// Only six- and eight-digit forms are read correctly. Xamarin.Forms also expands three-
        /// and four-digit forms, but here they are parsed as a plain number: #FFF gives 0xFFF,
        /// which yields alpha 0, red 0, green 15/255 and blue 1 instead of white.
        /// </summary>
        public static Color FromHex(string hex)
        {
            hex = hex.TrimStart('#');
            var argb = uint.Parse(hex.Length == 6 ? "FF" + hex : hex, NumberStyles.HexNumber);
            return new Color((argb >> 16 & 255) / 255.0, (argb >> 8 & 255) / 255.0, (argb & 255) / 255.0, (argb >> 24) / 255.0);
        }
    }

    public struct LayoutOptions
    {
        /// <summary>
        /// This carries no alignment or expansion, unlike Xamarin.Forms, where FillAndExpand fills
        /// the space and expands into it.
        /// </summary>
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions();
    }

    public class BindableProperty
    {
        public string PropertyName { get; private set; }
        public Type ReturnType { get; private set; }
        public object DefaultValue { get; private set; }
        public BindingMode DefaultBindingMode { get; private set; }
        internal Action<BindableObject, object, object> PropertyChanged { get; private set; }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, Action<BindableObject, object, object> propertyChanged = null)
        {
            return new BindableProperty { PropertyName = propertyName, ReturnType = returnType, DefaultValue = defaultValue, DefaultBindingMode = defaultBindingMode, PropertyChanged = propertyChanged };
        }

        public static BindableProperty Create<TDeclarer, TPropertyType>(Expression<Func<TDeclarer, TPropertyType>> getter, TPropertyType defaultValue)
        {
            return Create(((MemberExpression)getter.Body).Member.Name, typeof(TPropertyType), typeof(TDeclarer), defaultValue);
        }

        public static BindablePropertyKey CreateReadOnly(string propertyName, Type returnType, Type declaringType, object defaultValue)
        {
            // The key guards nothing here, because the public SetValue with the plain property
            // changes it as well. Xamarin.Forms throws when a read-only property is set without
            // its key.
            return new BindablePropertyKey(Create(propertyName, returnType, declaringType, defaultValue));
        }
    }

    public class BindablePropertyKey
    {
        internal BindablePropertyKey(BindableProperty property) { BindableProperty = property; }

        public BindableProperty BindableProperty { get; }
    }

    public class BindableObject : INotifyPropertyChanged
    {
        readonly Dictionary<BindableProperty, object> _values = new Dictionary<BindableProperty, object>();
        readonly Dictionary<BindableProperty, Binding> _bindings = new Dictionary<BindableProperty, Binding>();
        object _bindingContext;
        bool _isBindingContextSet;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get { return _bindingContext; }
            set
            {
                _isBindingContextSet = true;
                ApplyBindingContext(value);
            }
        }

        internal virtual IEnumerable<BindableObject> LogicalChildren => Enumerable.Empty<BindableObject>();

        internal void InheritBindingContext(object value)
        {
            if (!_isBindingContextSet)
                ApplyBindingContext(value);
        }

        void ApplyBindingContext(object value)
        {
            if (ReferenceEquals(_bindingContext, value))
                return;
            _bindingContext = value;
            foreach (var binding in _bindings.Values.ToList())
                binding.Apply(value);
            BindingContextChanged?.Invoke(this, EventArgs.Empty);
            foreach (var child in LogicalChildren)
                child?.InheritBindingContext(value);
        }

        public object GetValue(BindableProperty property)
        {
            return _values.TryGetValue(property, out var value) ? value : property.DefaultValue;
        }

        public void SetValue(BindableProperty property, object value)
        {
            var old = GetValue(property);
            if (Equals(old, value))
                return;
            _values[property] = value;
            property.PropertyChanged?.Invoke(this, old, value);
            OnPropertyChanged(property.PropertyName);
            if (_bindings.TryGetValue(property, out var binding))
                binding.ToSource();
        }

        protected void SetValue(BindablePropertyKey propertyKey, object value)
        {
            SetValue(propertyKey.BindableProperty, value);
        }

        public void SetBinding(BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null)
        {
            var binding = new Binding(this, targetProperty, path, mode == BindingMode.Default ? targetProperty.DefaultBindingMode : mode, converter);
            _bindings[targetProperty] = binding;
            binding.Apply(_bindingContext);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Keeps a target property and a property of the binding context in step.</summary>
        class Binding
        {
            readonly BindableObject _target;
            readonly BindableProperty _property;
            readonly string _path;
            readonly BindingMode _mode;
            readonly IValueConverter _converter;
            object _source;
            bool _isUpdatingTarget;

            public Binding(BindableObject target, BindableProperty property, string path, BindingMode mode, IValueConverter converter)
            {
                _target = target;
                _property = property;
                _path = path;
                _mode = mode;
                _converter = converter;
            }

            /// <summary>
            /// The path must be a single property name on the source's type. Xamarin.Forms accepts
            /// dotted paths and indexers, but here they find no property, so ToTarget and ToSource
            /// do nothing.
            /// </summary>
            PropertyInfo SourceProperty => _source?.GetType().GetProperty(_path);

            public void Apply(object source)
            {
                if (_source is INotifyPropertyChanged oldSource)
                    oldSource.PropertyChanged -= OnSourceChanged;
                _source = source;
                if (_source is INotifyPropertyChanged newSource && _mode != BindingMode.OneWayToSource)
                    newSource.PropertyChanged += OnSourceChanged;
                if (_mode == BindingMode.OneWayToSource)
                    ToSource();
                else
                    ToTarget();
            }

            void OnSourceChanged(object sender, PropertyChangedEventArgs e)
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == _path)
                    ToTarget();
            }

            void ToTarget()
            {
                var sourceProperty = SourceProperty;
                if (sourceProperty == null)
                    return;
                var value = sourceProperty.GetValue(_source);
                if (_converter != null)
                    value = _converter.Convert(value, _property.ReturnType, null, CultureInfo.CurrentCulture);
                _isUpdatingTarget = true;
                try { _target.SetValue(_property, value); }
                finally { _isUpdatingTarget = false; }
            }

            public void ToSource()
            {
                var sourceProperty = SourceProperty;
                if (_isUpdatingTarget || _mode == BindingMode.OneWay || sourceProperty?.SetMethod?.IsPublic != true)
                    return;
                var value = _target.GetValue(_property);
                if (_converter != null)
                    value = _converter.ConvertBack(value, sourceProperty.PropertyType, null, CultureInfo.CurrentCulture);
                sourceProperty.SetValue(_source, value);
            }
        }
    }

    /// <summary>A list that tells its owner of each item added.</summary>
    class OwnedCollection<T> : Collection<T>
    {
        readonly Action<T> _added;

        public OwnedCollection(Action<T> added) { _added = added; }

        /// <summary>
        /// Only insertion is followed. Removing a behaviour never calls OnDetachingFrom, whereas
        /// Xamarin.Forms detaches it.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            _added(item);
        }
    }

    public class Behavior : BindableObject
    {
        internal void AttachTo(BindableObject bindable) => OnAttachedTo(bindable);
        protected virtual void OnAttachedTo(BindableObject bindable) { }
        protected virtual void OnDetachingFrom(BindableObject bindable) { }
    }

    public class Behavior<T> : Behavior where T : BindableObject
    {
        protected override void OnAttachedTo(BindableObject bindable) => OnAttachedTo((T)bindable);
        protected virtual void OnAttachedTo(T bindable) { }
        protected virtual void OnDetachingFrom(T bindable) { }
    }

    public class Command : ICommand
    {
        readonly Action _execute;
        readonly Func<bool> _canExecute;

        public Command(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute?.Invoke() ?? true;

        public void Execute(object parameter) => _execute();

        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public class TextChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Only the new text is carried. In Xamarin.Forms, TextChangedEventArgs also carries the
        /// old text.
        /// </summary>
        public TextChangedEventArgs(string newTextValue) { NewTextValue = newTextValue; }

        public string NewTextValue { get; }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem) { SelectedItem = selectedItem; }

        public object SelectedItem { get; }
    }

    public class VisualElement : BindableObject
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);

        public VisualElement()
        {
            Behaviors = new OwnedCollection<Behavior>(b => b.AttachTo(this));
        }

        public bool IsVisible { get { return (bool)GetValue(IsVisibleProperty); } set { SetValue(IsVisibleProperty, value); } }
        /// <summary>
        /// IsEnabled, HeightRequest and BackgroundColor are plain properties here, not bindable as
        /// in Xamarin.Forms, so SetBinding cannot target them and no PropertyChanged is raised for
        /// them.
        /// </summary>
        public bool IsEnabled { get; set; } = true;
        public double HeightRequest { get; set; } = -1;
        public Color BackgroundColor { get; set; } = Color.Default;
        public IList<Behavior> Behaviors { get; }

        /// <summary>
        /// No focus is moved here; the result only says whether the element is both visible and
        /// enabled. Xamarin.Forms asks the platform to focus the element and reports whether that
        /// worked.
        /// </summary>
        public bool Focus() => IsVisible && IsEnabled;
    }

    public class View : VisualElement
    {
        public LayoutOptions VerticalOptions { get; set; }
    }

    public class StackLayout : View
    {
        public StackLayout()
        {
            Children = new OwnedCollection<View>(child => child.InheritBindingContext(BindingContext));
        }

        public IList<View> Children { get; }

        internal override IEnumerable<BindableObject> LogicalChildren => Children;
    }

    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Label));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Label), Color.Default);

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public Color TextColor { get { return (Color)GetValue(TextColorProperty); } set { SetValue(TextColorProperty, value); } }
    }

    public class Entry : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Entry), null, BindingMode.TwoWay,
            (entry, oldValue, newValue) => ((Entry)entry).TextChanged?.Invoke(entry, new TextChangedEventArgs((string)newValue)));

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public string Placeholder { get; set; }
        public Color TextColor { get; set; } = Color.Default;
    }

    public class Button : View
    {
        ICommand _command;

        public string Text { get; set; }

        /// <summary>The button is enabled while its command can execute.</summary>
        public ICommand Command
        {
            get { return _command; }
            set
            {
                if (_command != null)
                    _command.CanExecuteChanged -= OnCanExecuteChanged;
                _command = value;
                if (_command != null)
                    _command.CanExecuteChanged += OnCanExecuteChanged;
                OnCanExecuteChanged(this, EventArgs.Empty);
            }
        }

        void OnCanExecuteChanged(object sender, EventArgs e) => IsEnabled = _command?.CanExecute(null) ?? true;
    }

    public class Image : View
    {
        public string Source { get; set; }
    }

    public class ActivityIndicator : View
    {
        public static readonly BindableProperty IsRunningProperty = BindableProperty.Create(nameof(IsRunning), typeof(bool), typeof(ActivityIndicator), false);

        public bool IsRunning { get { return (bool)GetValue(IsRunningProperty); } set { SetValue(IsRunningProperty, value); } }
    }

    public class Picker : View
    {
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(Picker), null, BindingMode.TwoWay);

        public string Title { get; set; }
        public IList ItemsSource { get; set; }
        public object SelectedItem { get { return GetValue(SelectedItemProperty); } set { SetValue(SelectedItemProperty, value); } }
    }

    public class ListView : View
    {
        object _selectedItem;

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        public IEnumerable ItemsSource { get; set; }
        public DataTemplate ItemTemplate { get; set; }

        public object SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (_selectedItem == value)
                    return;
                _selectedItem = value;
                ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(value));
            }
        }
    }

    public class ImageCell : BindableObject
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(ImageCell));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(ImageCell), Color.Default);
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create("ImageSource", typeof(string), typeof(ImageCell));
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create("IsEnabled", typeof(bool), typeof(ImageCell), true);
    }

    /// <summary>Cells are not drawn here: the template is kept and not used.</summary>
    public class DataTemplate
    {
        public DataTemplate(Type type) { }

        public void SetBinding(BindableProperty property, string path) { }
    }

    public class Page : VisualElement
    {
        public string Title { get; set; }

        internal void SendAppearing() => OnAppearing();
        internal void SendDisappearing() => OnDisappearing();
        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }

        /// <summary>Writes the alert to standard output.</summary>
        public Task DisplayAlert(string title, string message, string cancel)
        {
            Console.WriteLine($"[{title}] {message} ({cancel})");
            return Task.CompletedTask;
        }

        /// <summary>Writes the question to standard output and reads the answer from standard input.</summary>
        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            Console.WriteLine($"[{title}] {message} ({accept}/{cancel})");
            return Task.FromResult(string.Equals(Console.ReadLine()?.Trim(), accept, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class ContentPage : Page
    {
        View _content;

        public View Content
        {
            get { return _content; }
            set
            {
                _content = value;
                _content?.InheritBindingContext(BindingContext);
            }
        }

        internal override IEnumerable<BindableObject> LogicalChildren => new[] { _content };
    }

    public class MasterDetailPage : Page
    {
        Page _detail;

        public Page Master { get; set; }
        public bool IsPresented { get; set; }

        /// <summary>The page shown; it appears when set.</summary>
        public Page Detail
        {
            get { return _detail; }
            set
            {
                _detail?.SendDisappearing();
                _detail = value;
                _detail?.SendAppearing();
            }
        }
    }

    public class ResourceDictionary : Dictionary<string, object>
    {
    }

    public class Application
    {
        public Application() { Current = this; }

        public static Application Current { get; set; }
        public Page MainPage { get; set; }
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();

        /// <summary>Called by the platform when the application starts.</summary>
        public void SendStart() => OnStart();
        protected virtual void OnStart() { }
        /// <summary>
        /// Nothing in this stub ever calls OnSleep or OnResume; only SendStart reaches OnStart. In
        /// Xamarin.Forms the platform calls all three as the app's state changes.
        /// </summary>
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType) { Implementor = implementorType; }

        public Type Implementor { get; }
    }

    public static class DependencyService
    {
        static readonly List<Type> _implementors = new List<Type>();
        static readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        /// <summary>Registers the [assembly: Dependency] types of the given assemblies; the platform calls it.</summary>
        public static void Initialize(params Assembly[] assemblies)
        {
            lock (_instances)
                _implementors.AddRange(assemblies.SelectMany(a => a.GetCustomAttributes<DependencyAttribute>()).Select(d => d.Implementor));
        }

        public static T Get<T>() where T : class
        {
            lock (_instances)
            {
                if (!_instances.TryGetValue(typeof(T), out var instance))
                {
                    var implementor = _implementors.FirstOrDefault(typeof(T).IsAssignableFrom);
                    if (implementor == null)
                        return null;
                    _instances[typeof(T)] = instance = Activator.CreateInstance(implementor);
                }
                return (T)instance;
            }
        }
    }

    public static class Device
    {
        public const string Android = "Android";

        /// <summary>
        /// This is fixed at Phone here, whereas in Xamarin.Forms the idiom depends on the device.
        /// </summary>
        public static TargetIdiom Idiom { get; } = TargetIdiom.Phone;
        public static string RuntimePlatform { get; set; }

        /// <summary>There is no UI thread here: the action runs at once.</summary>
        public static void BeginInvokeOnMainThread(Action action) => action();

        /// <summary>Calls back after each interval while the callback answers true.</summary>
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            // The callback runs on a thread-pool thread, not on the main thread as in
            // Xamarin.Forms. If the callback throws, the loop and the timer end.
            Task.Run(async () =>
            {
                do
                    await Task.Delay(interval);
                while (callback());
            });
        }
    }
}
