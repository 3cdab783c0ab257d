// Stand-in for the agLayoutDemo page and controls: named elements with their text and visibility.
using System;
using System.Collections.Generic;
using System.Windows;
using agLayoutDemo.Controls;

namespace agLayoutDemo
{
    public class Page : Control
    {
        public event EventHandler Loaded;

        /// <summary>
        /// Loaded fires only when this is called; Silverlight raises it itself once the page is
        /// loaded.
        /// </summary>
        internal void OnLoaded()
        {
            Loaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The element of that x:Name anywhere under the page, or null.
        /// </summary>
        public Control FindName(string name)
        {
            return Find(this, name);
        }

        static Control Find(Control control, string name)
        {
            if (control.Name == name)
                return control;
            foreach (Control child in control.Children)
            {
                Control found = Find(child, name);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}

namespace agLayoutDemo.Controls
{
    public class Control
    {
        public string Name { get; set; }
        public string Text { get; set; } = "";
        public Visibility Visibility { get; set; }
        public List<Control> Children { get; } = new List<Control>();
    }

    public class StackPanel : Control { }

    public class Label : Control { }

    public class TextBox : Control { }

    public class Button : Control
    {
        public event EventHandler Click;

        public void PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }
}
