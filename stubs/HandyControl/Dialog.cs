// Stand-in for HandyControl (HandyControl.Controls.Dialog): shows content over the element that carries the attached Dialog.Token.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("https://handyorg.github.io/handycontrol", "HandyControl.Controls")]

namespace HandyControl.Controls
{
    public class Dialog : ContentControl
    {
        private static readonly Dictionary<string, WeakReference<UIElement>> Hosts = new Dictionary<string, WeakReference<UIElement>>();

        public static readonly DependencyProperty TokenProperty = DependencyProperty.RegisterAttached(
            "Token", typeof(string), typeof(Dialog), new PropertyMetadata(null, OnTokenChanged));

        public static void SetToken(DependencyObject element, string value) => element.SetValue(TokenProperty, value);

        public static string GetToken(DependencyObject element) => (string)element.GetValue(TokenProperty);

        private static void OnTokenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UIElement element && e.NewValue is string token)
            {
                Hosts[token] = new WeakReference<UIElement>(element);
            }
        }

        private HostAdorner adorner;

        public bool IsClosed { get; private set; }

        public Dialog()
        {
            Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0));
            HorizontalContentAlignment = HorizontalAlignment.Center;
            VerticalContentAlignment = VerticalAlignment.Center;
        }

        // ContentControl's template draws no Background: draw the mask here, over the whole host, so it also takes the clicks.
        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Background, null, new Rect(RenderSize));
        }

        public static Dialog Show<T>(string token = "") where T : new()
        {
            return Show(new T(), token);
        }

        public static Dialog Show(object content, string token = "")
        {
            var dialog = new Dialog { Content = content };
            UIElement host = null;
            if (!string.IsNullOrEmpty(token) && Hosts.TryGetValue(token, out var reference))
            {
                reference.TryGetTarget(out host);
            }
            host = host ?? (Application.Current?.MainWindow?.Content as UIElement);
            if (host is Window window)
            {
                host = window.Content as UIElement;
            }
            var layer = host == null ? null : AdornerLayer.GetAdornerLayer(host);
            if (layer != null)
            {
                dialog.adorner = new HostAdorner(host, dialog);
                layer.Add(dialog.adorner);
            }
            return dialog;
        }

        public void Close()
        {
            if (IsClosed)
            {
                return;
            }
            IsClosed = true;
            if (adorner != null)
            {
                AdornerLayer.GetAdornerLayer(adorner.AdornedElement)?.Remove(adorner);
                adorner.Release();
            }
            Closed?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler Closed;

        private sealed class HostAdorner : Adorner
        {
            private Dialog child;

            public HostAdorner(UIElement adornedElement, Dialog child) : base(adornedElement)
            {
                this.child = child;
                AddVisualChild(child);
            }

            public void Release()
            {
                RemoveVisualChild(child);
                child = null;
            }

            protected override int VisualChildrenCount => child == null ? 0 : 1;

            protected override Visual GetVisualChild(int index) => child;

            protected override Size MeasureOverride(Size constraint)
            {
                var size = AdornedElement.RenderSize;
                child?.Measure(size);
                return size;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                child?.Arrange(new Rect(AdornedElement.RenderSize));
                return finalSize;
            }
        }
    }
}
