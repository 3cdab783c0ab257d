// Stand-in for Silverlight's System.Windows: the startup arguments of the page, and the plug-in's part
// of loading a page from its XAML.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Linq;
using agLayoutDemo;
using agLayoutDemo.Controls;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }

    public class WebApplication
    {
        public static WebApplication Current { get; } = new WebApplication();

        /// <summary>
        /// The host fills it; a missing key throws.
        /// </summary>
        public Dictionary<string, string> StartupArguments { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Creates the page of the root's x:Class (its assembly is named after its namespace), builds
        /// the controls under it, hooks each event attribute to the page's method of that name and
        /// raises Loaded.
        /// </summary>
        public Page LoadPage(string xamlPath)
        {
            XElement root = XElement.Load(xamlPath);
            string pageClass = root.Attribute(XName.Get("Class", "http://schemas.microsoft.com/winfx/2006/xaml")).Value;
            Page page = (Page)Activator.CreateInstance(Type.GetType(pageClass + ", " + pageClass.Remove(pageClass.LastIndexOf('.')), true));
            Build(page, root, page);
            page.OnLoaded();
            return page;
        }

        static void Build(Control control, XElement element, Page page)
        {
            foreach (XAttribute attribute in element.Attributes())
            {
                EventInfo handler = control.GetType().GetEvent(attribute.Name.LocalName);
                PropertyInfo property = control.GetType().GetProperty(attribute.Name.LocalName);
                if (handler != null)
                    handler.AddEventHandler(control, Delegate.CreateDelegate(handler.EventHandlerType, page, attribute.Value));
                else if (property != null)
                    property.SetValue(control, property.PropertyType.IsEnum ? Enum.Parse(property.PropertyType, attribute.Value) : attribute.Value);
            }
            foreach (XElement child in element.Elements())
            {
                Control childControl = (Control)Activator.CreateInstance(Type.GetType("agLayoutDemo.Controls." + child.Name.LocalName, true));
                Build(childControl, child, page);
                control.Children.Add(childControl);
            }
        }
    }
}
