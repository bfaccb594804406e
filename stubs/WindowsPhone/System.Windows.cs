/*
 * Stand-in for the Windows Phone 7 SDK's System.Windows: dependency properties kept in a dictionary,
 * the few element types the app uses, and the one dispatcher that the phone's UI thread runs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace System.Windows
{
    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public object GetValue(DependencyProperty property)
        {
            object value;
            return values.TryGetValue(property, out value) ? value : property.DefaultValue;
        }

        public void SetValue(DependencyProperty property, object value)
        {
            values[property] = value;
        }
    }

    public class DependencyProperty
    {
        internal object DefaultValue { get; private set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            // Without metadata a property defaults to its type's default, as Silverlight's do.
            object defaultValue = typeMetadata != null ? typeMetadata.DefaultValue
                : propertyType.IsValueType ? Activator.CreateInstance(propertyType) : null;
            return new DependencyProperty { DefaultValue = defaultValue };
        }
    }

    public class PropertyMetadata
    {
        internal object DefaultValue { get; private set; }

        public PropertyMetadata(object defaultValue)
        {
            DefaultValue = defaultValue;
        }
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public class Style
    {
    }

    public struct Size
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
    }

    public class FrameworkElement : DependencyObject
    {
        public object DataContext { get; set; }

        public event RoutedEventHandler Loaded;

        internal void RaiseLoaded()
        {
            if (Loaded != null)
                Loaded(this, new RoutedEventArgs());
        }
    }

    public class Control : FrameworkElement
    {
        public Control()
        {
            IsEnabled = true;
        }

        public object DefaultStyleKey { get; set; }

        /// <summary>
        /// A plain property here, so changing it raises no IsEnabledChanged event, which
        /// Silverlight's Control does.
        /// </summary>
        public bool IsEnabled { get; set; }

        // With no template there is no child to measure or arrange.
        protected virtual Size MeasureOverride(Size availableSize)
        {
            return new Size();
        }

        protected virtual Size ArrangeOverride(Size finalSize)
        {
            return finalSize;
        }
    }

    public class Application
    {
        internal static Application Current { get; private set; }

        public Application()
        {
            Current = this;
        }
    }

    public class Deployment
    {
        /// <summary>
        /// The setter lets tests swap in a fresh deployment and dispatcher; in Silverlight
        /// Deployment.Current can only be read.
        /// </summary>
        public static Deployment Current { get; internal set; }

        static Deployment()
        {
            Current = new Deployment();
        }

        public Dispatcher Dispatcher { get; private set; }

        internal Deployment()
        {
            Dispatcher = new Dispatcher();
        }
    }
}
